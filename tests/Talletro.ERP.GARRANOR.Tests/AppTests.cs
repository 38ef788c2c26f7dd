/*
 * Drives the whole client app in bUnit by rendering App against the in-memory server that
 * WebApplicationFactory starts from the server's Program. The constructor points bUnit's JS
 * interop at a dictionary that plays local storage, then registers the client services, MudBlazor
 * and the factory's HttpClient. xUnit builds a new instance for each test, so each test gets a
 * fresh dictionary, while the server is one fixture for the whole class, so its sessions and
 * changed passwords carry from test to test. Start renders a new App on the same services and
 * storage, which is how a test imitates a page reload. StartSignedIn signs in first and waits for
 * the menu.
 */
using AngleSharp.Dom;
using Bunit;
using GraphQL.Client.Extensions;
using GraphQL.Client.Serializer.Newtonsoft;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MudBlazor.Services;
using Talletro.Blazor.WASM.Client;
using Talletro.Blazor.WASM.Extensions;
using Talletro.ERP.GARRANOR.WASM;
using Talletro.ERP.GARRANOR.WASM.Pages;
using Talletro.ERP.GARRANOR.WASM.Pages.Identity;
using Talletro.ERP.GARRANOR.WASM.Shared.Layout;
using Talletro.Identity.Client.Interfaces;
using Xunit;

namespace Talletro.ERP.GARRANOR.Tests;

/// <summary>The app as Program joins it, against the back-end stand-in run in memory.</summary>
public class AppTests : BunitContext, IClassFixture<WebApplicationFactory<global::Program>>, IAsyncLifetime
{
    readonly Dictionary<string, string> storage = new();

    public AppTests(WebApplicationFactory<global::Program> server)
    {
        // In loose mode, JS calls that no handler plans for return default values instead of
        // failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // A desktop browser's window, so that the layout is not laid out for the smallest screens.
        JSInterop.Setup<BrowserWindowSize>("mudResizeListener.getBrowserWindowSize").SetResult(new BrowserWindowSize { Width = 1280, Height = 720 });
        // The two handlers share one dictionary, so a value written by setItem or removed by
        // removeItem is what a later getItem sees.
        JSInterop.AddInvocationHandler(new LocalStorage(storage));
        JSInterop.AddInvocationHandler(new LocalStorage.Reader(storage));
        // The file is read from the test's output folder, and the GraphQL client factory looks up
        // its endpoint addresses in it under GraphQL:{name}.
        var configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).Build();
        // bUnit's placeholders would stand before the authorization services that AddDefaultClientServices registers.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        Services.AddDefaultClientServices<NewtonsoftJsonSerializer>(configuration);
        Services.AddMudServices();
        // This is registered after the client services, so it is the HttpClient that gets
        // resolved, and the GraphQL factory's requests go to the in-memory server.
        Services.AddSingleton(server.CreateClient());
    }

    /// <summary>
    /// There is nothing to prepare, because the constructor already did the setup.
    /// </summary>
    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // MudBlazor's services are disposed only asynchronously.
    Task IAsyncLifetime.DisposeAsync() => base.DisposeAsync().AsTask();

    /// <summary>
    /// Navigating before the render lets App's router start at the given address. A second call
    /// builds a new App that reads the token and settings already in storage.
    /// </summary>
    IRenderedComponent<App> Start(string address = "/")
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(address);
        return Render<App>();
    }

    /// <summary>
    /// This signs in through IAuthenticationManager, where null means success. The wait for a menu
    /// link ensures the app menu has been loaded from the server before the test goes on.
    /// </summary>
    async Task<IRenderedComponent<App>> StartSignedIn(string address = "/", string userId = "admin", string password = "admin1234")
    {
        Assert.Null(await Services.GetRequiredService<IAuthenticationManager>().SignIn(userId, password));
        var app = Start(address);
        app.WaitForElement(".mud-navmenu .mud-nav-link");
        return app;
    }

    /// <summary>
    /// The lookup and click run inside WaitForAssertion, so they are retried while the app
    /// re-renders until an element with exactly this trimmed text exists. When several match, the
    /// last one in document order is clicked.
    /// </summary>
    static void Click(IRenderedComponent<App> app, string selector, string text) =>
        app.WaitForAssertion(() => app.FindAll(selector).Last(e => e.TextContent.Trim() == text).Click());

    /// <summary>
    /// Zip stops at the shorter sequence, so extra inputs are left alone. For example, Fill(inputs,
    /// "kim1234") changes only the first input and keeps the earlier values in the other two.
    /// </summary>
    static void Fill(IEnumerable<IElement> inputs, params string[] values)
    {
        foreach (var (input, value) in inputs.Zip(values))
            input.Change(value);
    }

    static string NavMenuText(IRenderedComponent<App> app) => app.Find(".mud-navmenu").TextContent;

    [Fact]
    public void NotSignedIn_ShowsLogin()
    {
        // The address requires sign-in, so Login is rendered in place of the item page.
        var app = Start("/item");

        app.WaitForAssertion(() => app.FindComponent<Login>());
        Assert.Empty(app.FindComponents<ItemMgt>());
    }

    [Fact]
    public void Login_RefusesWrongPassword_AndReloadsSignedIn()
    {
        var app = Start();
        app.WaitForAssertion(() => app.FindComponent<Login>());

        // The first input takes the user id and the second takes the password.
        Fill(app.FindAll("input"), "admin", "wrong");
        Click(app, "button", "로그인");
        app.WaitForAssertion(() => Assert.Contains("아이디 또는 비밀번호가 올바르지 않습니다.", app.Find(".mud-alert").TextContent));
        // A refused sign-in must leave no token behind.
        Assert.False(storage.ContainsKey("authToken"));

        Fill(app.FindAll("input"), "admin", "admin1234");
        Click(app, "button", "로그인");
        var navigation = Services.GetRequiredService<Bunit.TestDoubles.BunitNavigationManager>();
        // Successful sign-in ends in a forced reload. bUnit only records navigations, so the test
        // checks the latest entry in the history.
        app.WaitForAssertion(() => Assert.True(navigation.History.First().Options.ForceLoad));
        Assert.True(storage.ContainsKey("authToken"));

        // The new App finds the token in storage and shows the signed-in app bar.
        var reloaded = Start();
        reloaded.WaitForAssertion(() => Assert.Contains("GARRANOR ERP", reloaded.Find(".mud-appbar").TextContent));
    }

    [Fact]
    public async Task AppMenu_ListsVisibleApps_AndRemembersTheChosenOne()
    {
        var app = await StartSignedIn();
        Assert.Contains("기준 정보", NavMenuText(app));

        Click(app, ".mud-appbar button", "GARRANOR ERP");
        // Only these two apps appear in the popover list, in this order.
        app.WaitForAssertion(() => Assert.Equal(["GARRANOR ERP", "생산 관리"], app.FindAll(".mud-popover-open .mud-list-item").Select(e => e.TextContent.Trim())));
        Click(app, ".mud-popover-open .mud-list-item", "생산 관리");
        app.WaitForAssertion(() => Assert.Contains("작업 지시", NavMenuText(app)));
        // The chosen app's id is stored under LastSelectedApp, and the reloaded App below restores
        // that app.
        Assert.Equal("MES", storage["LastSelectedApp"]);

        var reloaded = Start();
        reloaded.WaitForAssertion(() => Assert.Contains("작업 지시", NavMenuText(reloaded)));
        Assert.Contains("생산 관리", reloaded.Find(".mud-appbar").TextContent);
    }

    [Fact]
    public async Task PageMenu_ShowsFoldersAsGroupsInSortOrder_AndNavigates()
    {
        var app = await StartSignedIn();

        // Only links directly under the drawer's top menu are counted here. Links inside groups
        // are checked separately.
        Assert.Equal(["홈", "기준 정보"], app.FindAll(".mud-drawer-content > .mud-navmenu > * > .mud-nav-link").Select(e => e.TextContent.Trim()));
        Assert.Equal(["기준 정보", "설비", "점검"], app.FindAll(".mud-nav-group").Select(e => e.GetAttribute("aria-label")));
        Assert.Equal(["품목 관리", "거래처 관리", "설비 관리", "점검 일정"], app.FindAll(".mud-nav-group .mud-nav-item").Select(e => e.TextContent.Trim()));
        // A second render with the same list shows the same menu.
        var menu = NavMenuText(app);
        // This re-renders only the menu component, with no new data.
        app.FindComponent<NavMenuItem>().Render();
        Assert.Equal(menu, NavMenuText(app));

        Click(app, ".mud-nav-link", "품목 관리");
        app.WaitForAssertion(() => app.FindComponent<ItemMgt>());
        // Clicking the item changes the address, and the router then shows ItemMgt.
        Assert.EndsWith("/item", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task DrawerButton_ClosesTheDrawer_AndIsRemembered()
    {
        var app = await StartSignedIn();
        // The drawer starts open when storage holds no DrawerOpen value.
        Assert.Contains("mud-drawer--open", app.Find(".mud-drawer").ClassName);

        // The first app bar button toggles the drawer.
        app.Find(".mud-appbar button").Click();
        app.WaitForAssertion(() => Assert.DoesNotContain("mud-drawer--open", app.Find(".mud-drawer").ClassName));
        // The state is stored as the string "false", and the reloaded App below reads it back.
        Assert.Equal("false", storage["DrawerOpen"]);

        var reloaded = Start();
        reloaded.WaitForAssertion(() => Assert.DoesNotContain("mud-drawer--open", reloaded.Find(".mud-drawer").ClassName));
    }

    [Fact]
    public async Task ThemeButton_SwitchesToTheDarkThemeAndBack()
    {
        var app = await StartSignedIn();
        // This value comes from the CSS variables that MudBlazor writes into the markup for the
        // dark palette.
        const string darkBackground = "--mud-palette-background: rgba(50,51,61,1)";
        Assert.DoesNotContain(darkBackground, app.Markup);

        app.Find("button[title=테마]").Click();
        app.WaitForAssertion(() => Assert.Contains(darkBackground, app.Markup));
        app.Find("button[title=테마]").Click();
        app.WaitForAssertion(() => Assert.DoesNotContain(darkBackground, app.Markup));
    }

    [Fact]
    public async Task ItemMgt_CheckboxAndToggleRespond()
    {
        var app = await StartSignedIn("/item");

        // The item page's checkbox starts checked.
        var checkbox = app.WaitForElement("input[type=checkbox]");
        Assert.True(checkbox.IsChecked());
        checkbox.Change(false);
        app.WaitForAssertion(() => Assert.False(app.Find("input[type=checkbox]").IsChecked()));
        Click(app, "button", "toggle");
        Assert.NotNull(app.Find(".mud-fab svg"));
    }

    [Fact]
    public async Task UnknownAddress_ShowsNothingHere()
    {
        // No page is routed at this address, so the router shows its not-found text.
        var app = await StartSignedIn("/customer");

        Assert.Contains("Sorry, there's nothing at this address.", app.Markup);
    }

    [Fact]
    public async Task ChangePassword_RefusesMismatchAndWrongCurrent_ThenChangesOnTheServer()
    {
        // This uses a second user so that the admin account keeps its password. The change below
        // stays on the shared server for the class's remaining tests.
        var app = await StartSignedIn(userId: "kim", password: "kim1234");
        app.FindAll(".mud-appbar button").Last().Click();
        Click(app, ".mud-popover-open .mud-list-item", "비밀번호 변경");

        // The dialog's three inputs take the current password, the new password and the
        // confirmation. Here the last two differ.
        Fill(app.WaitForElements(".mud-dialog input"), "kim1234", "new5678", "other");
        Click(app, ".mud-dialog button", "변경");
        app.WaitForAssertion(() => Assert.Contains("새 비밀번호와 확인이 다릅니다.", app.Find(".mud-dialog .mud-alert").TextContent));

        Fill(app.FindAll(".mud-dialog input"), "wrong", "new5678", "new5678");
        Click(app, ".mud-dialog button", "변경");
        // The matching passwords pass the dialog's check, and the server's 400 refusal text is
        // shown in the dialog.
        app.WaitForAssertion(() => Assert.Contains("현재 비밀번호가 올바르지 않습니다.", app.Find(".mud-dialog .mud-alert").TextContent));

        // Only the current password is refilled, and the other two inputs keep the new password
        // from the previous step.
        Fill(app.FindAll(".mud-dialog input"), "kim1234");
        Click(app, ".mud-dialog button", "변경");
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".mud-dialog")));
        Assert.Contains("비밀번호가 변경되었습니다.", app.Markup);

        var authenticationManager = Services.GetRequiredService<IAuthenticationManager>();
        // The old password is now refused, so SignIn returns a message instead of null.
        Assert.NotNull(await authenticationManager.SignIn("kim", "kim1234"));
        Assert.Null(await authenticationManager.SignIn("kim", "new5678"));
    }

    [Fact]
    public async Task Logout_SignsOut_AndShowsLogin()
    {
        var app = await StartSignedIn();

        void OpenLogout()
        {
            app.FindAll(".mud-appbar button").Last().Click();
            Click(app, ".mud-popover-open .mud-list-item", "로그아웃");
        }

        OpenLogout();
        // Cancelling closes the dialog and leaves the stored token in place.
        Click(app, ".mud-dialog button", "취소");
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".mud-dialog")));
        Assert.True(storage.ContainsKey("authToken"));

        OpenLogout();
        Click(app, ".mud-dialog button", "로그아웃");
        app.WaitForAssertion(() => app.FindComponent<Login>());
        Assert.False(storage.ContainsKey("authToken"));
    }

    [Fact]
    public async Task GraphQL_RefusesARequestWithoutASession()
    {
        // No one has signed in, so the request carries no session token and the server's
        // middleware answers 401 before GraphQL runs.
        var client = Services.GetRequiredService<IGraphQLClientFactory>().CreateGraphQLClient("biz");

        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetApps());
    }
}
