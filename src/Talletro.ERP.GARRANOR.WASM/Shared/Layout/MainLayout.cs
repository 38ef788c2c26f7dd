/*
 * Authenticated users get a Blazor layout with an app bar, a navigation drawer and the page body.
 * Anonymous users get only the body. On initialization the layout restores the drawer state and
 * the last chosen app from browser local storage and loads that app's list through a GraphQL
 * client. It then fills a cascaded assembly list from the app's semicolon-separated assembly
 * names. Picking an app from the app-bar menu repeats that loading and stores the choice. The
 * drawer's menu navigates through a cascaded command that records the target page and cascades it
 * down to the body. A viewport subscription made after the first render tracks the current
 * breakpoint and is released on disposal.
 */
using Blazored.LocalStorage;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Extensions;
using GraphQL.Client.Serializer.Newtonsoft;
using Talletro.Blazor.WASM.Extensions;
using Talletro.Blazor.WASM.Identity;
using Talletro.ERP.GARRANOR.WASM.Pages.Identity.Dialog;
using Talletro.Identity.Client.Interfaces;
using Talletro.Shared.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using VagabondK;
using Page = Talletro.Shared.Models.Page;

namespace Talletro.ERP.GARRANOR.WASM.Shared.Layout
{
    [Authorize]
    public class MainLayout : LayoutComponentBase, IAsyncDisposable
    {
        private const string MenuIcon = Icons.Material.Filled.Menu;
        private const string AppsIcon = Icons.Material.Filled.Apps;
        private const string ArrowDownIcon = Icons.Material.Filled.KeyboardArrowDown;
        private const string PaletteIcon = Icons.Material.Outlined.ColorLens;
        private const string MoreIcon = Icons.Material.Filled.MoreVert;
        private const string PersonIcon = Icons.Material.Filled.Person;
        private const string PeopleIcon = Icons.Material.Filled.PeopleAlt;
        private const string KeyIcon = Icons.Material.Filled.VpnKey;
        private const string LogoutIcon = Icons.Material.Filled.Logout;

        /// <summary>
        /// Reports viewport breakpoint changes; the subscription made in OnAfterRenderAsync must be
        /// removed with the same id in DisposeAsync.
        /// </summary>
        [Inject] IBrowserViewportService BreakpointListener { get; set; }
        [Inject] IGraphQLClientFactory GraphQLClientFactory { get; set; }
        [Inject] IAuthenticationManager AuthenticationManager { get; set; } = null!;
        [Inject] ILocalStorageService StorageService { get; set; }
        [Inject] IDialogService DialogService { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; } = null!;

        [CascadingParameter]
        Task<AuthenticationState>? AuthenticationStateTask { get; set; }

        /// <summary>
        /// Cascaded from an ancestor and changed in place, so whoever supplied the list sees the
        /// assemblies loaded for the selected app; when nothing cascades it, loading is skipped.
        /// </summary>
        [CascadingParameter] List<Assembly>? lazyLoadedAssemblies { get; set; } = null;

        bool drawerOpen = true;
        /// <summary>
        /// Starts at Md until the viewport listener reports a breakpoint, so the app name shows in
        /// the menu label at first.
        /// </summary>
        private Breakpoint _breakpoint = Breakpoint.Md;
        /// <summary>
        /// One id per layout instance, used both to subscribe and to unsubscribe.
        /// </summary>
        private Guid _subscriptionId = Guid.NewGuid();
        /// <summary>
        /// Replaced by defaultTheme in OnInitializedAsync, because DarkMode compares references and
        /// only works when currentTheme is one of the two theme instances below.
        /// </summary>
        private MudTheme currentTheme = new MudTheme();
        private MudTheme? defaultTheme = new MudTheme()
        {
            PaletteLight = new PaletteLight()
            {
                Black = "#272c34",
            },
            LayoutProperties = new LayoutProperties()
            {
                DefaultBorderRadius = "2px",
            },
        };
        /// <summary>
        /// The dark colors are placed in PaletteLight, which is the palette the theme provider uses
        /// here, since no dark-mode flag is passed.
        /// </summary>
        private MudTheme? darkTheme = new MudTheme()
        {
            PaletteLight = new PaletteLight()
            {
                Black = "#27272f",
                Background = "#32333d",
                BackgroundGray = "#27272f",
                Surface = "#373740",
                DrawerBackground = "#27272f",
                DrawerText = "rgba(255,255,255, 0.50)",
                DrawerIcon = "rgba(255,255,255, 0.50)",
                AppbarBackground = "#27272f",
                AppbarText = "rgba(255,255,255, 0.70)",
                TextPrimary = "rgba(255,255,255, 0.70)",
                TextSecondary = "rgba(255,255,255, 0.50)",
                ActionDefault = "#adadb1",
                ActionDisabled = "rgba(255,255,255, 0.26)",
                ActionDisabledBackground = "rgba(255,255,255, 0.12)",
                Divider = "rgba(255,255,255, 0.12)",
                DividerLight = "rgba(255,255,255, 0.06)",
                TableLines = "rgba(255,255,255, 0.12)",
                LinesDefault = "rgba(255,255,255, 0.12)",
                LinesInputs = "rgba(255,255,255, 0.3)",
                TextDisabled = "rgba(255,255,255, 0.2)",
            },
        };

        /// <summary>
        /// Null until OnInitializedAsync finishes for an authenticated user; the app menu treats
        /// null as an empty list.
        /// </summary>
        IEnumerable<AppDefinition> apps;
        AppDefinition selectedApp;
        string selectedAppId;
        /// <summary>
        /// Set by OnNavigate and cascaded to the body, so a page can read the menu entry that led
        /// to it.
        /// </summary>
        Page navigatedPage = null!;

        [Inject] Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; } = null!;
        [Inject] NavigationManager _navigationManager { get; set; } = null!;

        [Inject] TalletroStateProvider _stateProvider { get; set; } = null!;

        GraphQL.Client.Abstractions.IGraphQLClient? graphQLClient;

        /// <summary>
        /// Sequence numbers passed to the builder are fixed per call site so the renderer can match
        /// frames between renders; gaps in the numbering do no harm. The theme provider sits
        /// outside AuthorizeView so the theme applies in both states.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudThemeProvider>(0);
            builder.AddAttribute(1, "Theme", currentTheme);
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(3);
            builder.AddAttribute(4, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
            {
                // Anonymous users see only the routed body, without app bar or drawer.
                notAuthorized.AddContent(5, Body);
            }));
            builder.AddAttribute(6, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
            {
                authorized.OpenComponent<MudLayout>(7);
                authorized.AddAttribute(8, "ChildContent", (RenderFragment)(layout =>
                {
                    BuildAppBar(layout);
                    BuildDrawer(layout);
                    BuildMainContent(layout);
                }));
                authorized.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The app bar holds, in order: the drawer toggle, the app picker menu, the theme switch
        /// and the user menu.
        /// </summary>
        void BuildAppBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAppBar>(9);
            builder.AddAttribute(10, "Dense", true);
            builder.AddAttribute(11, "Elevation", 1);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(appBar =>
            {
                appBar.OpenComponent<MudIconButton>(13);
                appBar.AddAttribute(14, "Icon", MenuIcon);
                appBar.AddAttribute(15, "Size", Size.Medium);
                appBar.AddAttribute(16, "Color", Color.Inherit);
                appBar.AddAttribute(17, "Edge", Edge.Start);
                appBar.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => DrawerToggle()));
                appBar.CloseComponent();

                appBar.OpenComponent<MudSpacer>(20);
                appBar.CloseComponent();

                appBar.OpenComponent<MudMenu>(22);
                // On the Xs breakpoint the label is emptied so only the icons show; before an app
                // is chosen the label is null.
                appBar.AddAttribute(23, "Label", _breakpoint == Breakpoint.Xs ? "" : selectedApp?.Name);
                appBar.AddAttribute(24, "Color", Color.Inherit);
                // Falls back to the generic apps icon when the selected app has no icon or none is
                // selected.
                appBar.AddAttribute(25, "StartIcon", string.IsNullOrWhiteSpace(selectedApp?.Icon) ? AppsIcon : selectedApp?.Icon);
                appBar.AddAttribute(26, "EndIcon", ArrowDownIcon);
                appBar.AddAttribute(27, "ChildContent", (RenderFragment)(menu =>
                {
                    // Only visible apps are listed; while apps is still null the menu renders with
                    // no items.
                    foreach (var app in apps?.Where(a => a.IsVisible) ?? Enumerable.Empty<AppDefinition>())
                    {
                        menu.OpenComponent<MudMenuItem>(28);
                        // The foreach variable is fresh each iteration, so each item's handler
                        // selects its own app.
                        menu.AddAttribute(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectApp(app)));
                        menu.AddAttribute(31, "ChildContent", (RenderFragment)(item => item.AddContent(32, app.Name)));
                        menu.CloseComponent();
                    }
                }));
                appBar.CloseComponent();

                appBar.OpenComponent<MudDivider>(34);
                appBar.AddAttribute(35, "Vertical", true);
                appBar.AddAttribute(36, "FlexItem", true);
                appBar.AddAttribute(37, "Class", "my-3");
                appBar.CloseComponent();

                appBar.OpenComponent<MudIconButton>(39);
                appBar.AddAttribute(40, "Icon", PaletteIcon);
                appBar.AddAttribute(41, "Size", Size.Medium);
                appBar.AddAttribute(42, "Color", Color.Inherit);
                appBar.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => DarkMode()));
                appBar.AddAttribute(44, "Target", "_blank");
                appBar.AddAttribute(45, "Title", "테마");
                appBar.CloseComponent();

                appBar.OpenComponent<MudMenu>(47);
                appBar.AddAttribute(48, "Icon", MoreIcon);
                appBar.AddAttribute(49, "Color", Color.Inherit);
                appBar.AddAttribute(50, "AnchorOrigin", Origin.BottomRight);
                appBar.AddAttribute(51, "TransformOrigin", Origin.TopRight);
                appBar.AddAttribute(52, "ChildContent", (RenderFragment)(menu =>
                {
                    menu.OpenComponent<MudMenuItem>(53);
                    menu.AddAttribute(54, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudIcon>(55);
                        item.AddAttribute(56, "Icon", PersonIcon);
                        item.AddAttribute(57, "Size", Size.Small);
                        item.AddAttribute(58, "Class", "pe-5");
                        item.CloseComponent();
                        item.AddMarkupContent(59, "사용자 정보");
                    }));
                    menu.CloseComponent();

                    menu.OpenComponent<MudMenuItem>(61);
                    menu.AddAttribute(62, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudIcon>(63);
                        item.AddAttribute(64, "Icon", PeopleIcon);
                        item.AddAttribute(65, "Size", Size.Small);
                        item.AddAttribute(66, "Class", "pe-5");
                        item.CloseComponent();
                        item.AddMarkupContent(67, "사용자 변경");
                    }));
                    menu.CloseComponent();

                    menu.OpenComponent<MudMenuItem>(69);
                    menu.AddAttribute(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Opens the dialog with the given title; the result is not awaited.
                        DialogService.Show<ChangePassword>("비밀번호 변경");
                    }));
                    menu.AddAttribute(71, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudIcon>(72);
                        item.AddAttribute(73, "Icon", KeyIcon);
                        item.AddAttribute(74, "Size", Size.Small);
                        item.AddAttribute(75, "Class", "pe-5");
                        item.CloseComponent();
                        item.AddMarkupContent(76, "비밀번호 변경");
                    }));
                    menu.CloseComponent();

                    menu.OpenComponent<MudMenuItem>(78);
                    menu.AddAttribute(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        DialogService.Show<Logout>("로그아웃");
                    }));
                    menu.AddAttribute(80, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudIcon>(81);
                        item.AddAttribute(82, "Icon", LogoutIcon);
                        item.AddAttribute(83, "Size", Size.Small);
                        item.AddAttribute(84, "Class", "pe-5");
                        item.CloseComponent();
                        item.AddMarkupContent(85, "로그아웃");
                    }));
                    menu.CloseComponent();
                }));
                appBar.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The drawer's open state is a field, so toggling from the app bar and closing from the
        /// drawer itself both go through drawerOpen.
        /// </summary>
        void BuildDrawer(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDrawer>(87);
            builder.AddAttribute(88, "Elevation", 1);
            builder.AddAttribute(89, "ClipMode", DrawerClipMode.Docked);
            builder.AddAttribute(90, "Open", drawerOpen);
            // Closing from within the drawer updates the field only; unlike DrawerToggle it does
            // not write the state to local storage.
            builder.AddAttribute(91, "OpenChanged", EventCallback.Factory.Create<bool>(this, value =>
            {
                drawerOpen = value;
            }));
            builder.AddAttribute(92, "ChildContent", (RenderFragment)(drawer =>
            {
                drawer.OpenComponent<MudDrawerHeader>(93);
                drawer.AddAttribute(94, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(95, "<img src=\"logo.png\" height=\"40\">");
                }));
                drawer.CloseComponent();

                // Cascades the GraphQL client to the navigation menu; it stays null for a user who
                // was not authenticated during initialization.
                drawer.OpenComponent<CascadingValue<IGraphQLClient>>(97);
                drawer.AddAttribute(98, "Value", graphQLClient);
                drawer.AddAttribute(99, "ChildContent", (RenderFragment)(clientScope =>
                {
                    clientScope.OpenComponent<CascadingValue<InstantCommand<Page>>>(100);
                    // A new command wrapping OnNavigate is created on each render and cascaded to
                    // the menu, which invokes it with the page to open.
                    clientScope.AddAttribute(101, "Value", new InstantCommand<Page>(OnNavigate));
                    clientScope.AddAttribute(102, "ChildContent", (RenderFragment)(navigateScope =>
                    {
                        navigateScope.OpenComponent<NavMenu>(103);
                        // The menu receives the selected app's id, or null before an app is
                        // chosen.
                        navigateScope.AddAttribute(104, "AppId", selectedApp?.AppId);
                        navigateScope.CloseComponent();
                    }));
                    clientScope.CloseComponent();
                }));
                drawer.CloseComponent();

                drawer.OpenComponent<MudSpacer>(106);
                drawer.CloseComponent();

                drawer.OpenComponent<MudDivider>(108);
                drawer.CloseComponent();

                drawer.OpenComponent<MudText>(110);
                drawer.AddAttribute(111, "Typo", Typo.caption);
                drawer.AddAttribute(112, "Align", Align.Center);
                drawer.AddAttribute(113, "Class", "ma-2");
                drawer.AddAttribute(114, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(115, "© TalletroSoft 2022");
                }));
                drawer.CloseComponent();
            }));
            builder.CloseComponent();
        }

        void BuildMainContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudMainContent>(117);
            builder.AddAttribute(118, "ChildContent", (RenderFragment)(main =>
            {
                // Cascades the selected app and the last navigated page to the routed body, nested
                // so both are available to any page.
                main.OpenComponent<CascadingValue<AppDefinition>>(119);
                main.AddAttribute(120, "Value", selectedApp);
                main.AddAttribute(121, "ChildContent", (RenderFragment)(appScope =>
                {
                    appScope.OpenComponent<CascadingValue<Page>>(122);
                    appScope.AddAttribute(123, "Value", navigatedPage);
                    appScope.AddAttribute(124, "ChildContent", (RenderFragment)(pageScope =>
                    {
                        pageScope.OpenComponent<MudContainer>(125);
                        pageScope.AddAttribute(126, "MaxWidth", MaxWidth.False);
                        // MaxWidth.False lets the container stretch across the whole content area
                        // instead of capping its width.
                        pageScope.AddAttribute(127, "Class", "ma-0 ps-0 pe-n4");
                        pageScope.AddAttribute(128, "ChildContent", (RenderFragment)(container =>
                        {
                            container.AddContent(129, Body);
                        }));
                        pageScope.CloseComponent();
                    }));
                    appScope.CloseComponent();
                }));
                main.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // When no value is stored the read yields null, so a first visit opens the drawer.
            drawerOpen = await StorageService.GetItemAsync<bool?>("DrawerOpen") ?? true;
            currentTheme = defaultTheme!;

            // Apps and assemblies are loaded only for an authenticated user; otherwise apps and
            // selectedApp stay null.
            if ((await AuthenticationStateTask).User?.Identity?.IsAuthenticated == true)
            {
                // Creates the client registered under the name "biz"; it is kept in a field and
                // cascaded to the drawer menu.
                graphQLClient = GraphQLClientFactory.CreateGraphQLClient("biz");

                apps = await graphQLClient?.GetApps();

                selectedAppId = await StorageService.GetItemAsStringAsync("LastSelectedApp");
                // With no stored id the first app is taken; with a stored id only a matching app
                // is taken. For example, stored "B" over apps A, B selects B; stored "Z" selects
                // nothing, so no assemblies are loaded and the label stays empty.
                selectedApp = apps?.FirstOrDefault(a => string.IsNullOrWhiteSpace(selectedAppId) || a.AppId == selectedAppId);

                if (selectedApp != null)
                {
                    // The list is cleared first, so it holds only the chosen app's assemblies.
                    lazyLoadedAssemblies?.Clear();
                    // Empty entries are dropped, so "A;B;" loads A and B. An assembly that cannot
                    // be loaded throws and ends initialization.
                    foreach (var assemblyName in selectedApp.AssemblyName.Split(";", StringSplitOptions.RemoveEmptyEntries))
                    {
                        lazyLoadedAssemblies?.Add(Assembly.Load(assemblyName));
                    }
                }
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // ReportRate of 250 ms and NotifyOnBreakpointOnly limit callbacks to breakpoint
                // changes rather than every resize.
                await BreakpointListener
                    .SubscribeAsync(_subscriptionId, args =>
                        {
                            _breakpoint = args.Breakpoint;
                            // The callback can arrive outside the renderer's context, so the
                            // re-render is marshalled through InvokeAsync.
                            InvokeAsync(StateHasChanged);
                        },
                        new ResizeOptions { ReportRate = 250, NotifyOnBreakpointOnly = true }
                    );

                // A render after subscribing shows any breakpoint value set while the subscription
                // was being made.
                StateHasChanged();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Flips the state first, so the re-render that follows the click shows the new state
        /// without waiting for the storage write.
        /// </summary>
        async void DrawerToggle()
        {
            drawerOpen = !drawerOpen;
            await StorageService.SetItemAsync<bool>("DrawerOpen", drawerOpen);
        }

        /// <summary>
        /// Records the page before navigating, so the page cascaded to the body is already the
        /// target when the new route renders.
        /// </summary>
        void OnNavigate(Page page)
        {
            navigatedPage = page;
            // Navigates inside the app without a full page reload and adds a history entry instead
            // of replacing the current one.
            NavigationManager.NavigateTo(page.NavigationPath, false, false);
        }

        public async ValueTask DisposeAsync()
        {
            // Removes the viewport callback so it stops calling StateHasChanged on this layout
            // after disposal.
            await BreakpointListener.UnsubscribeAsync(_subscriptionId);
        }

        /// <summary>
        /// Compares by reference, so it switches between the two theme instances held in fields.
        /// </summary>
        void DarkMode()
        {
            if (currentTheme == defaultTheme)
                currentTheme = darkTheme!;
            else
                currentTheme = defaultTheme!;
        }

        /// <summary>
        /// Repeats the initialization steps for a new app: set the selection, reload the cascaded
        /// assemblies, then store the id so the next visit restores this app.
        /// </summary>
        async void SelectApp(AppDefinition app)
        {
            selectedAppId = app.AppId;
            selectedApp = app;

            lazyLoadedAssemblies?.Clear();
            foreach (var assemblyName in selectedApp.AssemblyName.Split(";", StringSplitOptions.RemoveEmptyEntries))
            {
                lazyLoadedAssemblies?.Add(Assembly.Load(assemblyName));
            }

            // The id is written as a plain string, the same form OnInitializedAsync reads back
            // with GetItemAsStringAsync.
            await StorageService.SetItemAsStringAsync("LastSelectedApp", selectedAppId);

            // Re-renders after the storage write, so the menu label, icon and drawer menu show the
            // new app.
            StateHasChanged();
        }
    }
}
