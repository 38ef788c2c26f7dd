/*
 * Relative paths, resolved in AuthenticationManager.Post against the configured IdentityServer
 * address.
 */
namespace Talletro.Blazor.WASM.Identity;

/// <summary>The identity server's endpoint paths.</summary>
public static class Routes
{
    public const string SignIn = "api/identity/signin";
    public const string SignOut = "api/identity/signout";
    public const string ChangePassword = "api/identity/changepassword";
}
