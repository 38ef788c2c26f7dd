/*
 * Turns a flat list of pages into nested navigation entries under one ParentPageId. Among the
 * pages whose ParentPageId matches, a folder that has children becomes a MudNavGroup, and a
 * non-folder becomes a MudNavLink whose click runs the cascaded NavigateCommand with that page.
 * Child folders are drawn by nested NavMenuItem instances, each given a filtered list and the
 * current folder's id. Entries appear in list order, which NavMenu has already sorted.
 */
using Blazored.LocalStorage;

using Talletro.Blazor.WASM.Extensions;
using Talletro.Blazor.WASM.Identity;
using Talletro.Shared.Models;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

using MudBlazor;

using System.Security.Claims;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Microsoft.AspNetCore.Components.Web;
using Page = Talletro.Shared.Models.Page;

namespace Talletro.ERP.GARRANOR.WASM.Shared.Layout
{
    [Authorize]
    public class NavMenuItem : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The loop works on a copy, so removing pages during rendering leaves the Pages
            // parameter untouched.
            var pages = Pages?.ToList();
            // Each pass takes the first page under ParentPageId and removes it at the end, so the
            // loop stops after at most one pass per page. A null or empty list renders nothing.
            while (pages?.Where(p => p.ParentPageId == ParentPageId).Any() == true)
            {
                // page is declared inside the loop, so each lambda below captures its own page
                // instead of the last one handled.
                var page = pages.First(p => p.ParentPageId == ParentPageId);

                // A folder with no children matches neither branch, so it is dropped without
                // rendering.
                if (page.IsFolder && pages.Where(p => p.ParentPageId == page.PageId).Any())
                {
                    __builder.OpenComponent<MudNavGroup>(0);
                    // A blank WebIcon falls back to a folder icon coloured Warning. A page that
                    // sets an icon keeps its own icon with inherited colour.
                    __builder.AddAttribute(1, "Icon", string.IsNullOrWhiteSpace(page.WebIcon) ? Icons.Material.Filled.Folder : page.WebIcon);
                    __builder.AddAttribute(2, "IconColor", string.IsNullOrWhiteSpace(page.WebIcon) ? Color.Warning : Color.Inherit);
                    __builder.AddAttribute(3, "Title", page.Title);
                    __builder.AddAttribute(4, "ChildContent", (RenderFragment)(__builder2 =>
                    {
                        // This reads the full Pages list, not the shrinking copy, so every direct
                        // child of the folder is listed in list order.
                        foreach (var child in Pages!.Where(p => p.ParentPageId == page.PageId))
                        {
                            if (child.IsFolder)
                            {
                                __builder2.OpenComponent<NavMenuItem>(5);
                                // The filter keeps the child folder itself plus every page not
                                // directly under the current folder. Paired with ParentPageId set
                                // to the current folder, this means the nested item matches only
                                // that child folder. For example, if folder A holds folder B and
                                // link C, and B holds D, the nested item for B gets B and D but
                                // not C. It then renders B as a group containing D.
                                __builder2.AddAttribute(6, "Pages", Pages!.Where(p => p.PageId == child.PageId || p.ParentPageId != page.PageId).ToList());
                                __builder2.AddAttribute(7, "ParentPageId", page.PageId);
                                __builder2.CloseComponent();
                            }
                            else
                            {
                                __builder2.OpenComponent<MudNavLink>(8);
                                // NavLinkMatch.All marks the link active only when the whole URL
                                // matches.
                                __builder2.AddAttribute(9, "Match", NavLinkMatch.All);
                                // Clicking does not follow an href. It passes the child page to
                                // the cascaded command, which decides where to go.
                                __builder2.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateCommand.Execute(child)));
                                __builder2.AddAttribute(12, "Icon", string.IsNullOrWhiteSpace(child.WebIcon) ? Icons.Material.Outlined.InsertDriveFile : child.WebIcon);
                                __builder2.AddAttribute(13, "ChildContent", (RenderFragment)(__builder3 =>
                                {
                                    __builder3.AddContent(14, child.Title);
                                }));
                                __builder2.CloseComponent();
                            }
                        }
                    }));
                    __builder.CloseComponent();
                }
                else if (!page.IsFolder)
                {
                    // A non-folder directly under ParentPageId becomes a single link with the same
                    // click behaviour as a link inside a group.
                    __builder.OpenComponent<MudNavLink>(15);
                    __builder.AddAttribute(16, "Match", NavLinkMatch.All);
                    __builder.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateCommand.Execute(page)));
                    __builder.AddAttribute(19, "Icon", string.IsNullOrWhiteSpace(page.WebIcon) ? Icons.Material.Outlined.InsertDriveFile : page.WebIcon);
                    __builder.AddAttribute(20, "ChildContent", (RenderFragment)(__builder2 =>
                    {
                        __builder2.AddContent(21, page.Title);
                    }));
                    __builder.CloseComponent();
                }

                // Removing the handled page lets the next First call find the next sibling in
                // order.
                pages.Remove(page);
            }
        }

        /// <summary>
        /// 상위 component인 NavMenu에서 호출
        /// </summary>
        [CascadingParameter]
        ICommand NavigateCommand { get; set; }

        /// <summary>
        /// 상위 component인 Navmenu에서 호출한 함수에 의해 calling parameter로 전딜된 인수
        /// </summary>
        [Parameter]
        public List<Page>? Pages { get; set; }
        /// <summary>
        /// The id whose direct children this instance renders. When it is not set it stays null,
        /// which selects pages that have no parent.
        /// </summary>
        [Parameter]
        public string? ParentPageId { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private TalletroStateProvider _stateProvider { get; set; }
    }
}
