using System.Security.Claims;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.Authorization;

namespace Talletro.Blazor.WASM.Identity;

/// <summary>
/// Signed in while the session token that sign-in stored in local storage is there.
/// </summary>
public class TalletroStateProvider(ILocalStorageService localStorage) : AuthenticationStateProvider
{
    public const string TokenKey = "authToken";
    public const string UserNameKey = "userName";

    /// <summary>The session token read at the last state check.</summary>
    public string? Token { get; private set; }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        Token = await localStorage.GetItemAsStringAsync(TokenKey);
        var identity = string.IsNullOrEmpty(Token)
            ? new ClaimsIdentity()
            : new ClaimsIdentity([new Claim(ClaimTypes.Name, await localStorage.GetItemAsStringAsync(UserNameKey) ?? "")], "Talletro");
        return new AuthenticationState(new ClaimsPrincipal(identity));
    }

    public void NotifyStateChanged() => NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
}
