using GraphQL.Client.Abstractions;
using GraphQL.Client.Extensions;
using GraphQL.Client.Http;
using Microsoft.Extensions.Configuration;
using Talletro.Blazor.WASM.Identity;

namespace Talletro.Blazor.WASM.Services;

/// <summary>Makes a client for a GraphQL endpoint named under "GraphQL" in appsettings.json, carrying the session's token.</summary>
public class GraphQLClientFactory(HttpClient httpClient, TalletroStateProvider stateProvider, IConfiguration configuration, IGraphQLJsonSerializer serializer) : IGraphQLClientFactory
{
    public IGraphQLClient CreateGraphQLClient(string name)
    {
        httpClient.DefaultRequestHeaders.Authorization = new("Bearer", stateProvider.Token);
        return new GraphQLHttpClient(new Uri(configuration[$"GraphQL:{name}"]!), serializer, httpClient);
    }
}
