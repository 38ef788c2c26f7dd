/*
 * A MudBlazor confirmation dialog for signing out, built by hand in BuildRenderTree: a question, a
 * cancel button, and a sign-out button. Signing out awaits IAuthenticationManager.SignOut, which
 * clears the stored session and notifies the authentication state, and only then closes the
 * dialog.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Talletro.Blazor.WASM.Identity;
using Talletro.Identity.Client.Interfaces;

namespace Talletro.ERP.GARRANOR.WASM.Pages.Identity.Dialog
{
    /// <summary>
    /// 로그아웃 확인 dialog: MainLayout의 사용자 메뉴에서 연다.
    /// </summary>
    public class Logout : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudDialog>(0);
            __builder.AddAttribute(1, "DialogContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudText>(2);
                __builder2.AddAttribute(3, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(4, "로그아웃 하시겠습니까?")));
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(5, "DialogActions", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudButton>(6);
                // Cancel ends the dialog as canceled, so a caller awaiting its result can tell it
                // apart from a sign-out, which ends with Close.
                __builder2.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
                __builder2.AddAttribute(8, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(9, "취소")));
                __builder2.CloseComponent();
                __builder2.OpenComponent<MudButton>(10);
                __builder2.AddAttribute(11, "Color", Color.Error);
                // Color.Error marks this button as the one that acts; the EventCallback awaits
                // SignOut before the component re-renders.
                __builder2.AddAttribute(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOut));
                __builder2.AddAttribute(13, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(14, "로그아웃")));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Close runs only after SignOut completes; if SignOut throws, the exception leaves the
        /// callback and the dialog is not closed.
        /// </summary>
        async Task SignOut()
        {
            await AuthenticationManager.SignOut();
            MudDialog.Close();
        }

        /// <summary>
        /// Cascaded by MudBlazor when the dialog is shown, and used to end it.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; } = null!;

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
