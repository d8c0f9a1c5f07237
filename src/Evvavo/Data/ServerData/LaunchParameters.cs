/*
 * API base URL plus access and refresh tokens, as JSON data.
 */
namespace Evvavo.Data.ServerData
{
    public class LaunchParameters : IJsonSerializable
    {
        public string apiBaseUrl { get; set; }
        public string accessToken { get; set; }
        public string refreshToken { get; set; }
    }
}
