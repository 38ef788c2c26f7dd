using Blazored.LocalStorage;

using GraphQL.Client.Abstractions;

using Talletro.Blazor.WASM.Extensions;
using Talletro.Blazor.WASM.Identity;
using Talletro.Blazor.WASM.Services;
using Talletro.Shared.Models;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using System.Security.Claims;

using VagabondK;

namespace Talletro.ERP.GARRANOR.WASM.Pages
{
    /// <summary>
    /// Blazor에서 page의 default URL은 폴더 구조 기반이다.
    /// 즉, Pages/Index.razor이면 /Index가 URL이 되는데, root url, 즉 https://localhost:5001/Index로 엑세스할 수 있다.
    /// 그런데, 이렇게 Route attribute를 정의하면 Root URL인 https://localhost:5001로 접근해도 Index.razor에 정의된 내용이 웹브라우저에 출력된다.
    /// </summary>
    [Route("/")]
    [Authorize]
    public class Index : ComponentBase
    {
        /// <summary>
        /// The Blazor injector sets these after construction and fails rendering if a service is
        /// unregistered. They are null inside a constructor and usable from OnInitialized onward.
        /// </summary>
        [Inject]
        private ILocalStorageService _localStorage { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private TalletroStateProvider _stateProvider { get; set; }
    }
}
