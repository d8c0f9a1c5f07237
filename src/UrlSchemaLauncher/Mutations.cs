/*
 * Named GraphQL mutation texts for GraphQLWrapper.SendMutation. Each query is a composite format
 * string: the doubled braces become literal GraphQL braces, and {0} and {1} receive the app token
 * and the client info inside quotes.
 */
namespace UrlSchemaLauncher
{
    public class Mutation
    {
        public string Name;
        public string Query;
    }

    public static class Mutations
    {
        public static readonly Mutation LoginAsAppRaw = new Mutation
        {
            Name = "loginAsApp",
            Query = @"mutation loginAsApp
                {{
                    loginAsApp(input:
                    {{
                        appToken: ""{0}""
                        clientInfo: ""{1}""
                    }})
                    {{
                        accessToken
                        refreshToken
                    }}
                }}"
        };
    }
}
