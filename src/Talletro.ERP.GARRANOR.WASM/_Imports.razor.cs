/*
 * Gathers the namespace imports shared by the Razor components. It also declares the same
 * Authorize attribute and the same three injected services as App, local storage, navigation and
 * the Talletro state provider, but it overrides no rendering method, so it renders nothing of its
 * own and only carries these declarations.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using MudBlazor;
using Talletro.ERP.GARRANOR.WASM;
using Talletro.ERP.GARRANOR.WASM.Shared;
using Talletro.ERP.GARRANOR.WASM.Shared.Layout;
using Talletro.ERP.GARRANOR.WASM.Pages.Identity;

namespace Talletro.ERP.GARRANOR.WASM;

[Microsoft.AspNetCore.Authorization.Authorize]
public class _Imports : ComponentBase
{
	[Inject]
	private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
	[Inject]
	private NavigationManager _navigationManager { get; set; }
	[Inject]
	private Blazor.WASM.Identity.TalletroStateProvider _stateProvider { get; set; }
}
