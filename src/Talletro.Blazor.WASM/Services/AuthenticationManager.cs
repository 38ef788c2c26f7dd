/*
 * Talks to the identity server over HTTP and keeps the session in browser local storage. Sign-in
 * stores the returned token and name, sign-out removes them, and both then have the state provider
 * re-read storage. Every request goes through Post, which sends the token the provider last read
 * as a bearer header.
 */
using System.Net.Http.Json;
using Blazored.LocalStorage;
using Microsoft.Extensions.Configuration;
using Talletro.Blazor.WASM.Identity;
using Talletro.Identity.Client.Interfaces;

namespace Talletro.Blazor.WASM.Services;

public class AuthenticationManager(HttpClient httpClient, ILocalStorageService localStorage, TalletroStateProvider stateProvider, IConfiguration configuration) : IAuthenticationManager
{
    record Session(string Token, string Name);

    public async Task<string?> SignIn(string userId, string password)
    {
        using var response = await Post(Routes.SignIn, new { userId, password });
        // A refusal returns the response body's text as the message; success expects a JSON body
        // with a token and a name.
        if (!response.IsSuccessStatusCode)
            return await response.Content.ReadAsStringAsync();
        var session = (await response.Content.ReadFromJsonAsync<Session>())!;
        // Both values are stored before NotifyStateChanged, because the provider reads them back
        // from storage.
        await localStorage.SetItemAsStringAsync(TalletroStateProvider.TokenKey, session.Token);
        await localStorage.SetItemAsStringAsync(TalletroStateProvider.UserNameKey, session.Name);
        stateProvider.NotifyStateChanged();
        return null;
    }

    public async Task SignOut()
    {
        // The local session is cleared whatever status the server answers.
        using var response = await Post(Routes.SignOut, new { });
        await localStorage.RemoveItemAsync(TalletroStateProvider.TokenKey);
        await localStorage.RemoveItemAsync(TalletroStateProvider.UserNameKey);
        stateProvider.NotifyStateChanged();
    }

    public async Task<string?> ChangePassword(string currentPassword, string newPassword)
    {
        using var response = await Post(Routes.ChangePassword, new { currentPassword, newPassword });
        return response.IsSuccessStatusCode ? null : await response.Content.ReadAsStringAsync();
    }

    Task<HttpResponseMessage> Post(string route, object body)
    {
        // The configured address needs a trailing slash, or its last segment is replaced: a base
        // path /id combined with api/identity/signin gives /api/identity/signin.
        var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(configuration["IdentityServer"]!), route)) { Content = JsonContent.Create(body) };
        request.Headers.Authorization = new("Bearer", stateProvider.Token);
        return httpClient.SendAsync(request);
    }
}
