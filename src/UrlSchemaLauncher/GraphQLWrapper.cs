/*
 * Sends GraphQL mutations over HTTP with Newtonsoft serialization and blocks until the reply
 * arrives. The mutation text is a composite format string, and the parameter list is pasted into
 * it as plain text. Failures come back as one localized exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GraphQL;
using GraphQL.Client.Http;
using GraphQL.Client.Serializer.Newtonsoft;

namespace UrlSchemaLauncher
{
    public class GraphQLWrapper
    {
        private readonly GraphQLHttpClient _client;

        public GraphQLWrapper(Uri endPoint)
        {
            _client = new GraphQLHttpClient(endPoint, new NewtonsoftJsonSerializer());
        }

        public GraphQLResponse<ResponseType> SendMutation<ResponseType>(Mutation mutation, List<string> parameters)
        {
            // Parameters fill {0}, {1} and so on in order, and literal braces in Query must be
            // doubled. Too few parameters makes string.Format throw FormatException, outside the
            // try.
            string queryString = string.Format(mutation.Query, parameters.ToArray());
            var request = new GraphQLRequest
            {
                OperationName = mutation.Name,
                Query = queryString
            };
            try
            {
                // Result blocks the calling thread, and a failed request surfaces as an
                // AggregateException, which the catch below handles.
                return _client.SendMutationAsync<ResponseType>(request, new CancellationToken()).Result;
            }
            catch (Exception ex)
            {
                // Every failure is replaced by a localized message that keeps only ex.Message;
                // Program.IsRussianLanguage picks the language.
                if (Program.IsRussianLanguage())
                    throw new Exception(
                        $" Проверьте, что Evvavo настроен корректно. Чтобы получить поддержку, напишите по адресу support@launcher.example. {ex.Message}.");
                throw new Exception(
                    $"Check that you have configured Evvavo correctly. You can contact support@launcher.example for support. {ex.Message}.");
            }
        }
    }
}
