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
        private const string MenuIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>";
        private const string AppsIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M4 8h4V4H4v4zm6 12h4v-4h-4v4zm-6 0h4v-4H4v4zm0-6h4v-4H4v4zm6 0h4v-4h-4v4zm6-10v4h4V4h-4zm-6 4h4V4h-4v4zm6 6h4v-4h-4v4zm0 6h4v-4h-4v4z\"/>";
        private const string ArrowDownIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M7.41 8.59L12 13.17l4.59-4.58L18 10l-6 6-6-6 1.41-1.41z\"/>";
        private const string PaletteIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 22C6.49 22 2 17.51 2 12S6.49 2 12 2s10 4.04 10 9c0 3.31-2.69 6-6 6h-1.77c-.28 0-.5.22-.5.5 0 .12.05.23.13.33.41.47.64 1.06.64 1.67 0 1.38-1.12 2.5-2.5 2.5zm0-18c-4.41 0-8 3.59-8 8s3.59 8 8 8c.28 0 .5-.22.5-.5 0-.16-.08-.28-.14-.35-.41-.46-.63-1.05-.63-1.650 0-1.38 1.12-2.5 2.5-2.5H16c2.21 0 4-1.79 4-4 0-3.86-3.59-7-8-7z\"/><circle cx=\"6.5\" cy=\"11.5\" r=\"1.5\"/><circle cx=\"9.5\" cy=\"7.5\" r=\"1.5\"/><circle cx=\"14.5\" cy=\"7.5\" r=\"1.5\"/><circle cx=\"17.5\" cy=\"11.5\" r=\"1.5\"/>";
        private const string MoreIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 8c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";
        private const string PersonIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
        private const string PeopleIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><g><g><path d=\"M16.67,13.13C18.04,14.06,19,15.32,19,17v3h4v-3 C23,14.82,19.43,13.53,16.67,13.13z\" fill-rule=\"evenodd\"/></g><g><circle cx=\"9\" cy=\"8\" fill-rule=\"evenodd\" r=\"4\"/></g><g><path d=\"M15,12c2.21,0,4-1.79,4-4c0-2.21-1.79-4-4-4c-0.47,0-0.91,0.1-1.33,0.24 C14.5,5.27,15,6.58,15,8s-0.5,2.73-1.33,3.76C14.09,11.9,14.53,12,15,12z\" fill-rule=\"evenodd\"/></g><g><path d=\"M9,13c-2.67,0-8,1.34-8,4v3h16v-3C17,14.34,11.67,13,9,13z\" fill-rule=\"evenodd\"/></g></g></g>";
        private const string KeyIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12.65 10C11.83 7.67 9.61 6 7 6c-3.31 0-6 2.69-6 6s2.69 6 6 6c2.61 0 4.83-1.67 5.65-4H17v4h4v-4h2v-4H12.65zM7 14c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2z\"/>";
        private const string LogoutIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 7l-1.41 1.41L18.17 11H8v2h10.17l-2.58 2.58L17 17l5-5zM4 5h8V3H4c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h8v-2H4V5z\"/>";

        [Inject] IBrowserViewportService BreakpointListener { get; set; }
        [Inject] IGraphQLClientFactory GraphQLClientFactory { get; set; }
        [Inject] IAuthenticationManager AuthenticationManager { get; set; } = null!;
        [Inject] ILocalStorageService StorageService { get; set; }
        [Inject] IDialogService DialogService { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; } = null!;

        [CascadingParameter]
        Task<AuthenticationState>? AuthenticationStateTask { get; set; }

        [CascadingParameter] List<Assembly>? lazyLoadedAssemblies { get; set; } = null;

        bool drawerOpen = true;
        private Breakpoint _breakpoint = Breakpoint.Md;
        private Guid _subscriptionId = Guid.NewGuid();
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

        IEnumerable<AppDefinition> apps;
        AppDefinition selectedApp;
        string selectedAppId;
        Page navigatedPage = null!;

        [Inject] Blazored.LocalStorage.ILocalStorageService _localStorage { get; set; } = null!;
        [Inject] NavigationManager _navigationManager { get; set; } = null!;

        [Inject] TalletroStateProvider _stateProvider { get; set; } = null!;

        GraphQL.Client.Abstractions.IGraphQLClient? graphQLClient;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudThemeProvider>(0);
            builder.AddAttribute(1, "Theme", currentTheme);
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(3);
            builder.AddAttribute(4, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
            {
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
                appBar.AddAttribute(23, "Label", _breakpoint == Breakpoint.Xs ? "" : selectedApp?.Name);
                appBar.AddAttribute(24, "Color", Color.Inherit);
                appBar.AddAttribute(25, "StartIcon", string.IsNullOrWhiteSpace(selectedApp?.Icon) ? AppsIcon : selectedApp?.Icon);
                appBar.AddAttribute(26, "EndIcon", ArrowDownIcon);
                appBar.AddAttribute(27, "ChildContent", (RenderFragment)(menu =>
                {
                    foreach (var app in apps?.Where(a => a.IsVisible) ?? Enumerable.Empty<AppDefinition>())
                    {
                        menu.OpenComponent<MudMenuItem>(28);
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

        void BuildDrawer(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDrawer>(87);
            builder.AddAttribute(88, "Elevation", 1);
            builder.AddAttribute(89, "ClipMode", DrawerClipMode.Docked);
            builder.AddAttribute(90, "Open", drawerOpen);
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

                drawer.OpenComponent<CascadingValue<IGraphQLClient>>(97);
                drawer.AddAttribute(98, "Value", graphQLClient);
                drawer.AddAttribute(99, "ChildContent", (RenderFragment)(clientScope =>
                {
                    clientScope.OpenComponent<CascadingValue<InstantCommand<Page>>>(100);
                    clientScope.AddAttribute(101, "Value", new InstantCommand<Page>(OnNavigate));
                    clientScope.AddAttribute(102, "ChildContent", (RenderFragment)(navigateScope =>
                    {
                        navigateScope.OpenComponent<NavMenu>(103);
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
            drawerOpen = await StorageService.GetItemAsync<bool?>("DrawerOpen") ?? true;
            currentTheme = defaultTheme!;

            if ((await AuthenticationStateTask).User?.Identity?.IsAuthenticated == true)
            {
                graphQLClient = GraphQLClientFactory.CreateGraphQLClient("biz");

                apps = await graphQLClient?.GetApps();

                selectedAppId = await StorageService.GetItemAsStringAsync("LastSelectedApp");
                selectedApp = apps?.FirstOrDefault(a => string.IsNullOrWhiteSpace(selectedAppId) || a.AppId == selectedAppId);

                if (selectedApp != null)
                {
                    lazyLoadedAssemblies?.Clear();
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
                await BreakpointListener
                    .SubscribeAsync(_subscriptionId, args =>
                        {
                            _breakpoint = args.Breakpoint;
                            InvokeAsync(StateHasChanged);
                        },
                        new ResizeOptions { ReportRate = 250, NotifyOnBreakpointOnly = true }
                    );

                StateHasChanged();
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        async void DrawerToggle()
        {
            drawerOpen = !drawerOpen;
            await StorageService.SetItemAsync<bool>("DrawerOpen", drawerOpen);
        }

        void OnNavigate(Page page)
        {
            navigatedPage = page;
            NavigationManager.NavigateTo(page.NavigationPath, false, false);
        }

        public async ValueTask DisposeAsync()
        {
            await BreakpointListener.UnsubscribeAsync(_subscriptionId);
        }

        void DarkMode()
        {
            if (currentTheme == defaultTheme)
                currentTheme = darkTheme!;
            else
                currentTheme = defaultTheme!;
        }

        async void SelectApp(AppDefinition app)
        {
            selectedAppId = app.AppId;
            selectedApp = app;

            lazyLoadedAssemblies?.Clear();
            foreach (var assemblyName in selectedApp.AssemblyName.Split(";", StringSplitOptions.RemoveEmptyEntries))
            {
                lazyLoadedAssemblies?.Add(Assembly.Load(assemblyName));
            }

            await StorageService.SetItemAsStringAsync("LastSelectedApp", selectedAppId);

            StateHasChanged();
        }
    }
}
