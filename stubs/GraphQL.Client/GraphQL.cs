// Stand-in for the GraphQL.Client packages (namespace GraphQL): only the members the launcher calls.
namespace GraphQL
{
    public class GraphQLRequest
    {
        public string Query { get; set; }
        public string OperationName { get; set; }
    }

    public class GraphQLResponse<T>
    {
        public T Data { get; set; }
        public GraphQLError[] Errors { get; set; }
    }

    public class GraphQLError
    {
        public string Message { get; set; }
    }
}
