/*
 * Shapes for the loginAsApp GraphQL reply, where data.loginAsApp holds the access and refresh
 * tokens.
 */
namespace UrlSchemaLauncher
{
    public static class DataTypes
    {
        public class LoginAsAppData
        {
            public LoginAsApp loginAsApp { get; set; }
        }

        public class LoginAsApp
        {
            public string accessToken;
            public string refreshToken;
        }
    }
}
