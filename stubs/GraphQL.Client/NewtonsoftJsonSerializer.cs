// Stand-in for the GraphQL.Client packages: writes a request as GraphQL's JSON body and reads its answer.
using GraphQL;
using Newtonsoft.Json;

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer
    {
        public string SerializeToString(GraphQLRequest request)
        {
            return JsonConvert.SerializeObject(new { query = request.Query, operationName = request.OperationName });
        }

        public GraphQLResponse<T> DeserializeFromString<T>(string json)
        {
            return JsonConvert.DeserializeObject<GraphQLResponse<T>>(json);
        }
    }
}
