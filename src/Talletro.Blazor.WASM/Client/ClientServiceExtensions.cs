/*
 * Registers the services the client's components inject: browser local storage, authorization, a
 * scoped HttpClient, the authentication state provider, the identity server client and a GraphQL
 * client factory. The builder overload picks the configuration and forwards to the service
 * collection overload, which does the registering.
 */
using Blazored.LocalStorage;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Extensions;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Talletro.Blazor.WASM.Identity;
using Talletro.Blazor.WASM.Services;
using Talletro.Identity.Client.Interfaces;

namespace Talletro.Blazor.WASM.Client;

public static class ClientServiceExtensions
{
    /// <summary>
    /// Registers what the components inject. A null configuration takes the back end's addresses from wwwroot/appsettings.json.
    /// </summary>
    public static WebAssemblyHostBuilder AddDefaultClientServices<TSerializer>(this WebAssemblyHostBuilder builder, IConfiguration? configuration)
        where TSerializer : IGraphQLJsonSerializer, new()
    {
        builder.Services.AddDefaultClientServices<TSerializer>(configuration ?? builder.Configuration);
        return builder;
    }

    public static IServiceCollection AddDefaultClientServices<TSerializer>(this IServiceCollection services, IConfiguration configuration)
        where TSerializer : IGraphQLJsonSerializer, new()
    {
        services.AddBlazoredLocalStorage();
        services.AddAuthorizationCore();
        services.AddScoped(_ => new HttpClient());
        services.AddScoped<TalletroStateProvider>();
        // Forwarding the base type to the same scoped TalletroStateProvider means Blazor's
        // authorization reads the instance that AuthenticationManager notifies.
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<TalletroStateProvider>());
        // ActivatorUtilities fills the other constructor arguments from the container and uses the
        // configuration passed here, and a new TSerializer in the next line.
        services.AddScoped<IAuthenticationManager>(sp => ActivatorUtilities.CreateInstance<AuthenticationManager>(sp, configuration));
        services.AddScoped<IGraphQLClientFactory>(sp => ActivatorUtilities.CreateInstance<GraphQLClientFactory>(sp, configuration, new TSerializer()));
        return services;
    }
}
