namespace Talletro.Identity.Client.Interfaces;

/// <summary>The identity server's client. Each call answers the server's refusal message, or null when it succeeded.</summary>
public interface IAuthenticationManager
{
    Task<string?> SignIn(string userId, string password);
    Task SignOut();
    Task<string?> ChangePassword(string currentPassword, string newPassword);
}
