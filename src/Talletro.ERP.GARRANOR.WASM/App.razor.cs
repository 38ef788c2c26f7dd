/*
 * Builds the app's root component tree: MudBlazor dialog, snackbar and popover providers, then a
 * Router that scans the program's assembly plus a list of extra assemblies. A matched route
 * renders through AuthorizeRouteView with MainLayout as the default layout, and the Login
 * component appears when the user is not authorized. An unmatched address shows a fixed message
 * inside MainLayout. The same list instance is the router's AdditionalAssemblies and the value
 * cascaded to routed pages.
 */
using Microsoft.AspNetCore.Authorization;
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
using System.Collections.Generic;
using Talletro.ERP.GARRANOR.WASM;
using Talletro.ERP.GARRANOR.WASM.Shared;
using Talletro.ERP.GARRANOR.WASM.Shared.Layout;
using Talletro.ERP.GARRANOR.WASM.Pages.Identity;

namespace Talletro.ERP.GARRANOR.WASM;

[Authorize]
public class App : ComponentBase
{
	[Inject]
	private Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; }
	[Inject]
	private NavigationManager _navigationManager { get; set; }
	[Inject]
	private Blazor.WASM.Identity.TalletroStateProvider _stateProvider { get; set; }
	/// <summary>
	/// Starts empty, so at first only routes in the program's own assembly can match.
	/// </summary>
	private List<System.Reflection.Assembly> lazyLoadedAssemblies = new List<System.Reflection.Assembly>();

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<MudDialogProvider>(0);
		__builder.AddAttribute(1, "CloseButton", true);
		__builder.CloseComponent();
		__builder.AddMarkupContent(2, "\n");
		__builder.OpenComponent<MudSnackbarProvider>(3);
		__builder.CloseComponent();
		// Sequence numbers only need to be unique, fixed constants within one builder, so this
		// provider takes 25 and the later numbers stay as they are.
		__builder.OpenComponent<MudPopoverProvider>(25);
		__builder.CloseComponent();
		__builder.AddMarkupContent(4, "\n\n\n\n");
		__builder.OpenComponent<Router>(5);
		__builder.AddAttribute(6, "AppAssembly", typeof(Program).Assembly);
		__builder.AddAttribute(7, "AdditionalAssemblies", lazyLoadedAssemblies);
		__builder.AddAttribute(8, "PreferExactMatches", true);
		__builder.AddAttribute(9, "Found", new RenderFragment<RouteData>(routeData => __builder2 =>
		{
			// Cascading the list object itself lets routed pages reach the same instance the
			// router was given.
			__builder2.OpenComponent<CascadingValue<List<System.Reflection.Assembly>>>(10);
			__builder2.AddAttribute(11, "Value", lazyLoadedAssemblies);
			__builder2.AddAttribute(12, "ChildContent", new RenderFragment(__builder3 =>
			{
				__builder3.OpenComponent<AuthorizeRouteView>(13);
				__builder3.AddAttribute(14, "RouteData", routeData);
				__builder3.AddAttribute(15, "DefaultLayout", typeof(MainLayout));
				// An unauthorized user sees Login in place of the requested page, at the same
				// address.
				__builder3.AddAttribute(16, "NotAuthorized", new RenderFragment<AuthenticationState>(context => __builder4 =>
				{
					__builder4.OpenComponent<Login>(17);
					__builder4.CloseComponent();
				}));
				__builder3.CloseComponent();
			}));
			__builder2.CloseComponent();
		}));
		__builder.AddAttribute(18, "NotFound", new RenderFragment(__builder2 =>
		{
			// NotFound content lies outside AuthorizeRouteView, so authentication state is
			// cascaded here for anything in MainLayout that consumes it.
			__builder2.OpenComponent<CascadingAuthenticationState>(19);
			__builder2.AddAttribute(20, "ChildContent", new RenderFragment(__builder3 =>
			{
				__builder3.OpenComponent<LayoutView>(21);
				__builder3.AddAttribute(22, "Layout", typeof(MainLayout));
				__builder3.AddAttribute(23, "ChildContent", new RenderFragment(__builder4 =>
				{
					__builder4.AddMarkupContent(24, "<p>Sorry, there's nothing at this address.</p>");
				}));
				__builder3.CloseComponent();
			}));
			__builder2.CloseComponent();
		}));
		__builder.CloseComponent();
	}
}
