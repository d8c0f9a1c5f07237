// Stand-in for the GraphQL.Client packages: posts a GraphQL request over HTTP and reads data and errors.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GraphQL.Client.Serializer.Newtonsoft;

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClient
    {
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly Uri _endPoint;
        private readonly NewtonsoftJsonSerializer _serializer;

        public GraphQLHttpClient(Uri endPoint, NewtonsoftJsonSerializer serializer)
        {
            _endPoint = endPoint;
            _serializer = serializer;
        }

        public async Task<GraphQLResponse<T>> SendMutationAsync<T>(GraphQLRequest request,
            CancellationToken cancellationToken)
        {
            var content = new StringContent(_serializer.SerializeToString(request), Encoding.UTF8, "application/json");
            using var response = await _httpClient.PostAsync(_endPoint, content, cancellationToken).ConfigureAwait(false);
            // A failed status throws HttpRequestException here, whereas the real client throws its
            // own GraphQLHttpRequestException.
            response.EnsureSuccessStatusCode();
            var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return _serializer.DeserializeFromString<T>(json);
        }
    }
}
