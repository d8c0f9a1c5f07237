/*
 * Message sent over the named pipe. StringEnumConverter writes Command as its EnumMember text,
 * such as "launch", instead of a number. The launch data travels as public fields serialized by
 * their names, e.g. LaunchParams.ApiBaseUrl.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evvavo
{
    public class PipeCommand
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public PipeCommandType Command;
        public PipeLaunchCommandData LaunchParams;

        public class PipeLaunchCommandData
        {
            public string Lang;
            public int ProjectId;
            public int SceneId;
            public int ProjectConfigurationId;
            public PlatformMode PlatformMode;
            public GameMode LaunchMode;
            public string AccessToken;
            public string RefreshToken;
            public string ApiBaseUrl;
            public int WorkspaceId;
        }
    }
}
