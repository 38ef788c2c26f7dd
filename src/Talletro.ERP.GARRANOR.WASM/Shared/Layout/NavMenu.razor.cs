/*
 * Renders the side navigation for the app given by AppId. When AppId is set, the component asks
 * the cascaded GraphQL client for the user's pages, sorts them by SortOrder and stores the list in
 * Pages. The menu passes on the NavigateCommand it receives from an ancestor as a cascading
 * ICommand. It then hands Pages to a NavMenuItem, which builds the nested links and groups and
 * runs that command on click.
 */
using Blazored.LocalStorage;

using GraphQL.Client.Abstractions;

using Talletro.Blazor.WASM.Extensions;
using Talletro.Blazor.WASM.Identity;
using Talletro.Shared.Models;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using System.Security.Claims;
using System.Windows.Input;
using Page = Talletro.Shared.Models.Page;

namespace Talletro.ERP.GARRANOR.WASM.Shared.Layout
{
    [Authorize]
    public class NavMenu : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudNavMenu>(0);
            __builder.AddAttribute(1, "Dense", true);
            __builder.AddAttribute(2, "Bordered", true);
            __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
            {
                // Cascading the command by type ICommand lets every NavMenuItem below pick it up,
                // including the ones nested inside groups, without it being passed as a parameter.
                __builder2.OpenComponent<CascadingValue<ICommand>>(4);
                __builder2.AddAttribute(5, "Value", NavigateCommand);
                __builder2.AddAttribute(6, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<NavMenuItem>(7);
                    // Pages stays null until a response has been stored, and a null list makes
                    // NavMenuItem render nothing. No ParentPageId is passed here, so only pages
                    // whose ParentPageId is null show at the top level.
                    __builder3.AddAttribute(8, "Pages", Pages);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// 상위 component인 MainLayout.razor
        /// </summary>
        [CascadingParameter]
        ICommand NavigateCommand { get; set; }

        /// <summary>
        /// 상위 component인 MainLayout.razor
        /// </summary>
        [CascadingParameter]
        public IGraphQLClient? GraphQLClient { get; set; }

        /// <summary>
        /// Each new value runs OnParametersSetAsync again, which loads the pages for that app.
        /// </summary>
        [Parameter]
        public string? AppId { get; set; }

        /// <summary>
        /// 화면 구성에 필요한 page(화면) 목록에 관한 collection
        /// </summary>
        List<Page>? Pages { get; set; }

        /// <summary>
        /// Blazor 상에서 component의 생명주기는 OnInitializedAsync가 호출된 직후, OnParametersSetAsync가 호출된다.
        /// GraphQL query를 처리하기 위해, GraphQLClient의 GetUserPages 함수를 호출한다.
        /// </summary>
        /// <returns>Task</returns>
        protected override async Task OnParametersSetAsync()
        {
            // When AppId is null, empty or whitespace, nothing is fetched and the current Pages
            // are kept.
            if (!String.IsNullOrWhiteSpace(AppId))
            {
                // AppId is copied before the await so it can be compared after the response
                // arrives.
                var appId = AppId;
                // OrderBy is stable, so pages with the same SortOrder keep the order they had in
                // the response. For example, SortOrder values 2, 1, 2 become 1, 2, 2. A null
                // result leaves pages null.
                var pages = (await GraphQLClient?.GetUserPages(appId)!)?.OrderBy(p => p.SortOrder)?.ToList();
                // 응답이 오는 사이에 다른 app이 선택되었으면 그 응답은 버린다.
                if (appId == AppId)
                    Pages = pages;
            }
        }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private TalletroStateProvider _stateProvider { get; set; }
    }
}
