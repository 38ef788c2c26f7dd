/*
 * Typed queries on a GraphQL client: each supplies its query text, variables and root field, and
 * Query returns that one field's value.
 */
using GraphQL;
using GraphQL.Client.Abstractions;
using Talletro.Shared.Models;

namespace Talletro.Blazor.WASM.Extensions;

public static class GraphQLClientExtensions
{
    public static Task<List<AppDefinition>> GetApps(this IGraphQLClient client) =>
        client.Query<List<AppDefinition>>("apps", "{ apps { appId name icon isVisible assemblyName } }", null);

    public static Task<List<Page>> GetUserPages(this IGraphQLClient client, string appId) =>
        client.Query<List<Page>>("userPages",
            "query($appId: String!) { userPages(appId: $appId) { pageId parentPageId title webIcon isFolder sortOrder navigationPath } }",
            new { appId });

    static async Task<T> Query<T>(this IGraphQLClient client, string field, string query, object? variables)
    {
        // The data is read as a dictionary keyed by root field, so field must match the query's
        // root, as "apps" does. Any errors, even alongside data, become one exception whose
        // message joins theirs with spaces.
        var response = await client.SendQueryAsync<Dictionary<string, T>>(new GraphQLRequest { Query = query, Variables = variables });
        if (response.Errors?.Length > 0)
            throw new InvalidOperationException(string.Join(" ", response.Errors.Select(e => e.Message)));
        return response.Data[field];
    }
}
