// Stand-in for the GraphQL.Client packages (not served): a GraphQL request sent by HTTP POST,
// its answer's data and errors, the client factory's interface, and a serializer on Newtonsoft.Json.
using System.Net;
using System.Text;
using GraphQL.Client.Abstractions;

namespace GraphQL
{
    public class GraphQLRequest
    {
        public string Query { get; set; } = "";
        public object? Variables { get; set; }
    }

    public class GraphQLError
    {
        public string Message { get; set; } = "";
    }

    public class GraphQLResponse<T>
    {
        public T Data { get; set; } = default!;
        public GraphQLError[]? Errors { get; set; }
    }
}

namespace GraphQL.Client.Abstractions
{
    public interface IGraphQLClient
    {
        Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default);
    }

    public interface IGraphQLJsonSerializer
    {
        string SerializeToString(GraphQLRequest request);
        GraphQLResponse<TResponse> DeserializeFromString<TResponse>(string json);
    }
}

namespace GraphQL.Client.Extensions
{
    public interface IGraphQLClientFactory
    {
        IGraphQLClient CreateGraphQLClient(string name);
    }
}

namespace GraphQL.Client.Http
{
    public class GraphQLHttpClient(Uri endPoint, IGraphQLJsonSerializer serializer, HttpClient httpClient) : IGraphQLClient
    {
        public async Task<GraphQLResponse<TResponse>> SendQueryAsync<TResponse>(GraphQLRequest request, CancellationToken cancellationToken = default)
        {
            var content = new StringContent(serializer.SerializeToString(request), Encoding.UTF8, "application/json");
            // Any other failing status throws HttpRequestException here, whereas the library
            // throws its own GraphQLHttpRequestException, which carries the status and the body.
            using var response = await httpClient.PostAsync(endPoint, content, cancellationToken);
            // A GraphQL server answers a query it refuses with 400 and the errors in its body.
            if (response.StatusCode != HttpStatusCode.BadRequest)
                response.EnsureSuccessStatusCode();
            return serializer.DeserializeFromString<TResponse>(await response.Content.ReadAsStringAsync(cancellationToken));
        }
    }
}

namespace GraphQL.Client.Serializer.Newtonsoft
{
    public class NewtonsoftJsonSerializer : IGraphQLJsonSerializer
    {
        static readonly global::Newtonsoft.Json.JsonSerializerSettings Settings = new()
        {
            ContractResolver = new global::Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
        };

        public string SerializeToString(GraphQLRequest request) => global::Newtonsoft.Json.JsonConvert.SerializeObject(request, Settings);

        public GraphQLResponse<TResponse> DeserializeFromString<TResponse>(string json) =>
            global::Newtonsoft.Json.JsonConvert.DeserializeObject<GraphQLResponse<TResponse>>(json, Settings)!;
    }
}
