/*
 * Launch settings whose lowercase property names are the JSON keys; only multiplayerMode is
 * nullable, so a missing key leaves the other members at their defaults.
 */
using Newtonsoft.Json;

namespace Evvavo.Data.ServerData
{
    public class LaunchArguments : IJsonSerializable
    {
        public MultiplayerMode? multiplayerMode { get; set; }
        public GameMode gm { get; set; }
        public PlatformMode platformMode { get; set; }
        public string lang { get; set; }
        public int sceneId { get; set; }
        public int projectId { get; set; }
        public int projectConfigurationId { get; set; }
    }
}
