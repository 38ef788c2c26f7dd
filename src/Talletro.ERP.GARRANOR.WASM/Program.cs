/*
 * Entry point that creates the WebAssembly host and mounts App onto the element with id "app". It
 * registers the shared client services with the Newtonsoft GraphQL serializer, a scoped lazy
 * assembly loader and MudBlazor services with bottom-right snackbars, then runs the host.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor;
using MudBlazor.Services;
using Talletro.Blazor.WASM.Client;
using GraphQL.Client.Serializer.Newtonsoft;

namespace Talletro.ERP.GARRANOR.WASM;

public class Program
{
	public static async Task Main(string[] args)
	{
		var builder = WebAssemblyHostBuilder.CreateDefault(args);
		builder.RootComponents.Add<App>("#app");

		builder.AddDefaultClientServices<NewtonsoftJsonSerializer>(null);
		builder.Services.AddScoped<Microsoft.AspNetCore.Components.WebAssembly.Services.LazyAssemblyLoader>();
		// MudBlazor Service
		builder.Services.AddMudServices(config =>
		{
			config.SnackbarConfiguration.PositionClass = Defaults.Classes.Position.BottomRight;
		});


		await builder.Build().RunAsync();
	}
}
