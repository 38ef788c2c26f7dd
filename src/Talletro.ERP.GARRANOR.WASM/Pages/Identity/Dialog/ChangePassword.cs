/*
 * A MudBlazor dialog that asks for the current password and the new one twice, then sends the
 * change to the identity server through IAuthenticationManager. Its render tree is built by hand:
 * three password fields write into private strings through ValueChanged callbacks, an error alert
 * appears while message is set, and the two buttons cancel or submit. A mismatch is caught here
 * without a server call; a refusal shows the server's text, and success shows a snackbar and
 * closes the dialog.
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
    /// 비밀번호 변경 dialog: MainLayout의 사용자 메뉴에서 연다.
    /// </summary>
    public class ChangePassword : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudDialog>(0);
            __builder.AddAttribute(1, "DialogContent", (RenderFragment)(__builder2 =>
            {
                BuildPasswordField(__builder2, "현재 비밀번호", currentPassword, __value => currentPassword = __value);
                BuildPasswordField(__builder2, "새 비밀번호", newPassword, __value => newPassword = __value);
                BuildPasswordField(__builder2, "새 비밀번호 확인", confirmPassword, __value => confirmPassword = __value);
                // message holds either the local mismatch text or the server's refusal text; null
                // hides the alert.
                if (message != null)
                {
                    __builder2.OpenComponent<MudAlert>(2);
                    __builder2.AddAttribute(3, "Severity", Severity.Error);
                    __builder2.AddAttribute(4, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(5, message)));
                    __builder2.CloseComponent();
                }
            }));
            __builder.AddAttribute(6, "DialogActions", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudButton>(7);
                __builder2.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog.Cancel()));
                __builder2.AddAttribute(9, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(10, "취소")));
                __builder2.CloseComponent();
                __builder2.OpenComponent<MudButton>(11);
                __builder2.AddAttribute(12, "Color", Color.Primary);
                // An EventCallback built with this as receiver re-renders the dialog after Submit
                // finishes, which is what makes a new message appear.
                __builder2.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                __builder2.AddAttribute(14, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(15, "변경")));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        void BuildPasswordField(RenderTreeBuilder __builder, string label, string value, Action<string> setValue)
        {
            __builder.OpenComponent<MudTextField<string>>(16);
            __builder.AddAttribute(17, "Label", label);
            __builder.AddAttribute(18, "InputType", InputType.Password);
            __builder.AddAttribute(19, "Value", value);
            // Each change stores the text through setValue and re-renders this component, so the
            // field's Value shows the stored text.
            __builder.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            __builder.CloseComponent();
        }

        private string currentPassword = "";
        private string newPassword = "";
        private string confirmPassword = "";
        private string? message;

        async Task Submit()
        {
            // For example, a new password "abc" confirmed as "abd" sets the mismatch message and
            // returns; the dialog stays open and nothing is sent.
            if (newPassword != confirmPassword)
            {
                message = "새 비밀번호와 확인이 다릅니다.";
                return;
            }
            // A null answer means success; otherwise the server's text stays in message, the
            // fields keep their input, and the alert shows it after the re-render.
            message = await AuthenticationManager.ChangePassword(currentPassword, newPassword);
            if (message == null)
            {
                Snackbar.Add("비밀번호가 변경되었습니다.", Severity.Success);
                MudDialog.Close();
            }
        }

        /// <summary>
        /// Cascaded by MudBlazor when the dialog is shown; Cancel ends it as canceled, Close as
        /// confirmed.
        /// </summary>
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set; } = null!;

        [Inject]
        private IAuthenticationManager AuthenticationManager { get; set; } = null!;

        [Inject]
        private ISnackbar Snackbar { get; set; } = null!;

        [Inject]
        private ILocalStorageService _localStorage { get; set; } = null!;

        [Inject]
        private NavigationManager _navigationManager { get; set; } = null!;

        [Inject]
        private TalletroStateProvider _stateProvider { get; set; } = null!;
    }
}
