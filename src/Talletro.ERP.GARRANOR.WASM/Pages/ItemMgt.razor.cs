/*
 * Renders the item management page at /item for signed-in users. The page is a grid holding three
 * things: a dense toolbar with search, add, delete and save icon buttons split by vertical
 * dividers; a row with a "사용" checkbox bound to isUsed and a button that flips toggle; and a small
 * add button next to a menu listing the same four actions. All markup is built in BuildRenderTree.
 * The only handlers wired up are the checkbox's ValueChanged and the toggle button's OnClick. Each
 * writes a property of this component, and the component then renders again.
 */
using Blazored.LocalStorage;

using GraphQL;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Extensions;

using Talletro.Blazor.WASM.Extensions;
using Talletro.Blazor.WASM.Identity;
using Talletro.Blazor.WASM.Services;
using Talletro.Shared.Models;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using System.Security.Claims;

using VagabondK;

using Routes = Talletro.Blazor.WASM.Identity.Routes;

namespace Talletro.ERP.GARRANOR.WASM.Pages
{
    /// <summary>
    /// The route makes the page answer at /item, and [Authorize] marks it as needing an
    /// authenticated user before it is shown.
    /// </summary>
    [Route("/item")]
    [Authorize]
    public class ItemMgt : ComponentBase
    {
        /// <summary>
        /// Each nested RenderFragment lambda gets its own builder and becomes the ChildContent of
        /// the component opened just before it. The integer passed to each call is the frame's
        /// sequence number, which Blazor's diff uses to match frames between renders, so each
        /// number must stay tied to its position in this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // MudGrid is the single root frame, and every other element is placed inside its
            // ChildContent.
            __builder.OpenComponent<MudGrid>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudItem>(2);
                // xs 12 makes the toolbar item take all 12 grid columns from the smallest
                // breakpoint up, so the toolbar always spans the full row.
                __builder2.AddAttribute(3, "xs", 12);
                __builder2.AddAttribute(4, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudPaper>(5);
                    __builder3.AddAttribute(6, "Elevation", 1);
                    __builder3.AddAttribute(7, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<MudToolBar>(8);
                        // Dense shrinks the toolbar's height so the icon buttons sit in a compact
                        // strip.
                        __builder4.AddAttribute(9, "Dense", true);
                        __builder4.AddAttribute(10, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.OpenComponent<MudIconButton>(11);
                            // The Title values are the button tooltips: 조회 for search, then 추가, 삭제
                            // and 저장 on the buttons that follow.
                            __builder5.AddAttribute(12, "Icon", Icons.Material.Outlined.Search);
                            __builder5.AddAttribute(13, "Title", "조회");
                            __builder5.CloseComponent();
                            // These whitespace strings are kept as text nodes between components
                            // and do not change layout.
                            __builder5.AddMarkupContent(14, "\n                ");
                            // Vertical FlexItem dividers split the toolbar into groups: search,
                            // then add and delete, then save, with a trailing divider after save.
                            __builder5.OpenComponent<MudDivider>(15);
                            __builder5.AddAttribute(16, "Vertical", true);
                            __builder5.AddAttribute(17, "FlexItem", true);
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(18, "\n                ");
                            __builder5.OpenComponent<MudIconButton>(19);
                            __builder5.AddAttribute(20, "Icon", Icons.Material.Outlined.Add);
                            __builder5.AddAttribute(21, "Title", "추가");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(22, "\n                ");
                            __builder5.OpenComponent<MudIconButton>(23);
                            __builder5.AddAttribute(24, "Icon", Icons.Material.Outlined.Delete);
                            __builder5.AddAttribute(25, "Title", "삭제");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(26, "\n                ");
                            __builder5.OpenComponent<MudDivider>(27);
                            __builder5.AddAttribute(28, "Vertical", true);
                            __builder5.AddAttribute(29, "FlexItem", true);
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(30, "\n                ");
                            __builder5.OpenComponent<MudIconButton>(31);
                            __builder5.AddAttribute(32, "Icon", Icons.Material.Outlined.Save);
                            __builder5.AddAttribute(33, "Title", "저장");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(34, "\n                ");
                            __builder5.OpenComponent<MudDivider>(35);
                            __builder5.AddAttribute(36, "Vertical", true);
                            __builder5.AddAttribute(37, "FlexItem", true);
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(38, "\n    ");
                // This second MudItem sets no breakpoint width, so its size comes from MudItem's
                // defaults instead of spanning 12 columns.
                __builder2.OpenComponent<MudItem>(39);
                __builder2.AddAttribute(40, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudPaper>(41);
                    __builder3.AddAttribute(42, "Elevation", 0);
                    // The d-flex align-center classes lay the checkbox and the button out in a
                    // row, centred vertically.
                    __builder3.AddAttribute(43, "Class", "d-flex align-center");
                    __builder3.AddAttribute(44, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenComponent<MudCheckBox<bool>>(45);
                        __builder4.AddAttribute(46, "Label", "사용");
                        __builder4.AddAttribute(47, "Dense", true);
                        __builder4.AddAttribute(48, "Size", Size.Small);
                        // Value and ValueChanged together form a two-way binding: the checkbox
                        // shows isUsed, and each user change writes the new bool back to it.
                        __builder4.AddAttribute(49, "Value", isUsed);
                        // The callback is created with this as its receiver, so after isUsed is
                        // assigned the page renders again with the new value.
                        __builder4.AddAttribute(50, "ValueChanged", EventCallback.Factory.Create<bool>(this, __value => { isUsed = __value; }));
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(51, "\n            ");
                        __builder4.OpenComponent<MudButton>(52);
                        // Each click inverts toggle, for example true becomes false, and the page
                        // then renders again because the callback's receiver is this component.
                        __builder4.AddAttribute<MouseEventArgs>(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { toggle = !toggle; }));
                        __builder4.AddAttribute(54, "ChildContent", (RenderFragment)(__builder5 =>
                        {
                            __builder5.AddContent(55, "toggle");
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(56, "\n\n\n    ");
                // A small primary-colour floating button with an add icon and the label 추가, with
                // no click handler attached.
                __builder2.OpenComponent<MudFab>(57);
                __builder2.AddAttribute(58, "Color", Color.Primary);
                __builder2.AddAttribute(59, "StartIcon", Icons.Material.Filled.Add);
                __builder2.AddAttribute(60, "Label", "추가");
                __builder2.AddAttribute(61, "Size", Size.Small);
                __builder2.AddAttribute(62, "IconSize", Size.Small);
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(63, "\n\n    ");
                // AnchorOrigin TopRight with TransformOrigin BottomRight places the menu's
                // bottom-right corner at the button's top-right corner, so the list opens upward
                // from the button.
                __builder2.OpenComponent<MudMenu>(64);
                __builder2.AddAttribute(65, "Icon", Icons.Material.Outlined.Add);
                __builder2.AddAttribute(66, "Size", Size.Large);
                __builder2.AddAttribute(67, "AnchorOrigin", Origin.TopRight);
                __builder2.AddAttribute(68, "TransformOrigin", Origin.BottomRight);
                __builder2.AddAttribute(69, "Color", Color.Primary);
                // align-self-end pushes the menu button to the end of the grid's cross axis.
                __builder2.AddAttribute(70, "Class", "align-self-end");
                __builder2.AddAttribute(71, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<MudMenuItem>(72);
                    __builder3.AddAttribute(73, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(74, "조회");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(75, "\n        ");
                    __builder3.OpenComponent<MudMenuItem>(76);
                    __builder3.AddAttribute(77, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(78, "추가");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(79, "\n        ");
                    __builder3.OpenComponent<MudMenuItem>(80);
                    __builder3.AddAttribute(81, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(82, "삭제");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(83, "\n        ");
                    __builder3.OpenComponent<MudMenuItem>(84);
                    __builder3.AddAttribute(85, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.AddMarkupContent(86, "저장");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        /// <summary>
        /// 특정 컬럼 선택해서 검색창으로 결과 보여줌
        /// </summary>
        private string? searchText { get; set; }

        /// <summary>
        /// Grid 폐이지의 상태 확인
        /// </summary>
        private bool toggle { get; set; }

        /// <summary>
        /// Grid 로딩 화면
        /// </summary>
        private bool loading;

        /// <summary>
        /// Grid 컬럼헤드 정의
        /// </summary>
        private MudTHeadRow? mudTHeadRow;

        [Inject]
        private GraphQL.Client.Extensions.IGraphQLClientFactory GraphQLClientFactory { get; set; }

        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private TalletroStateProvider _stateProvider { get; set; }

        /// <summary>
        /// Starts as true, so the "사용" checkbox is checked on the first render.
        /// </summary>
        private bool isUsed { get; set; } = true;

        private IGraphQLClient? graphQLClient;

        private IEnumerable<string> columns = new string[] { "" };
    }
}
