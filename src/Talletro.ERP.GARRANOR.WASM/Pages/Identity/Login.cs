/*
 * The sign-in page: a centered card with a title, user ID and password fields, an error alert
 * while message is set, and a sign-in button, all built by hand in BuildRenderTree. The fields
 * write into private strings through ValueChanged, and the button calls
 * IAuthenticationManager.SignIn, which stores the session in local storage on success. Success
 * reloads the current address with a full page load so the app starts again and reads the
 * signed-in state; a refusal shows the server's text in the alert.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Talletro.Blazor.WASM.Identity;
using Talletro.Identity.Client.Interfaces;

namespace Talletro.ERP.GARRANOR.WASM.Pages.Identity
{
    /// <summary>
    /// 로그인 화면: 로그인하지 않은 사용자에게 App이 보여준다.
    /// </summary>
    public class Login : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudContainer>(0);
            // ExtraSmall caps the card's width, and mt-16 sets it down from the top of the page.
            __builder.AddAttribute(1, "MaxWidth", MaxWidth.ExtraSmall);
            __builder.AddAttribute(2, "Class", "mt-16");
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudPaper>(4);
                __builder2.AddAttribute(5, "Elevation", 1);
                __builder2.AddAttribute(6, "Class", "pa-8 d-flex flex-column gap-4");
                __builder2.AddAttribute(7, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudText>(8);
                    __builder3.AddAttribute(9, "Typo", Typo.h5);
                    __builder3.AddAttribute(10, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(11, "GARRANOR 로그인")));
                    __builder3.CloseComponent();

                    __builder3.OpenComponent<MudTextField<string>>(12);
                    __builder3.AddAttribute(13, "Label", "아이디");
                    __builder3.AddAttribute(14, "Value", userId);
                    // The value arrives on MudTextField's change event rather than per keystroke,
                    // as Immediate is not set, and each change re-renders this page.
                    __builder3.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => userId = __value));
                    __builder3.CloseComponent();

                    __builder3.OpenComponent<MudTextField<string>>(16);
                    __builder3.AddAttribute(17, "Label", "비밀번호");
                    __builder3.AddAttribute(18, "InputType", InputType.Password);
                    __builder3.AddAttribute(19, "Value", password);
                    __builder3.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => password = __value));
                    __builder3.CloseComponent();

                    // message is null until an attempt fails; it then keeps the server's text
                    // until the next answer replaces it.
                    if (message != null)
                    {
                        __builder3.OpenComponent<MudAlert>(21);
                        __builder3.AddAttribute(22, "Severity", Severity.Error);
                        __builder3.AddAttribute(23, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(24, message)));
                        __builder3.CloseComponent();
                    }

                    __builder3.OpenComponent<MudButton>(25);
                    __builder3.AddAttribute(26, "Variant", Variant.Filled);
                    __builder3.AddAttribute(27, "Color", Color.Primary);
                    // An EventCallback built with this as receiver re-renders the page after
                    // SignIn finishes, which is what shows a new message.
                    __builder3.AddAttribute(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SignIn));
                    __builder3.AddAttribute(29, "ChildContent", (RenderFragment)(__builder4 => __builder4.AddContent(30, "로그인")));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        private string userId = "";
        private string password = "";
        private string? message;

        async Task SignIn()
        {
            message = await AuthenticationManager.SignIn(userId, password);
            // forceLoad reloads the page from the server instead of routing inside the client, so
            // the app restarts and reads the newly stored token; using the current Uri keeps the
            // user on the address they opened.
            if (message == null)
                _navigationManager.NavigateTo(_navigationManager.Uri, forceLoad: true);
        }

        [Inject]
        private IAuthenticationManager AuthenticationManager { get; set; } = null!;

        [Inject]
        private ILocalStorageService _localStorage { get; set; } = null!;

        [Inject]
        private NavigationManager _navigationManager { get; set; } = null!;

        [Inject]
        private TalletroStateProvider _stateProvider { get; set; } = null!;
    }
}
