/*
 * Starts the Blazor WebAssembly client by mounting the root components. It then registers
 * authentication, MudBlazor with snackbar settings, storage, current-user and HTTP services, and
 * builds the host. Before running, it fetches the application settings from the web API through
 * the named client. The fetched settings go into the variable that the AppOptions singleton hands
 * out, so the fetch finishes before RunAsync.
 */
using System;
using BlazorClient;
using BlazorClient.Options;
using BlazorClient.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Authorization;

internal class Program
{
    public static async Task Main(string[] args)
    {
        var builder = WebAssemblyHostBuilder.CreateDefault(args);
        builder.RootComponents.Add<App>("#app");
        builder.RootComponents.Add<HeadOutlet>("head::after");

        builder.Services.AddScoped<ApiAuthenticationStateProvider>();
        // Two separate scoped registrations let the provider be resolved by its own type and as
        // AuthenticationStateProvider, but each registration creates its own instance within a
        // scope.
        builder.Services.AddScoped<AuthenticationStateProvider, ApiAuthenticationStateProvider>();
        builder.Services.AddMudServices(config =>
        {
            config.SnackbarConfiguration.PositionClass = Defaults.Classes.Position.BottomLeft;
            config.SnackbarConfiguration.PreventDuplicates = false;
            config.SnackbarConfiguration.NewestOnTop = false;
            config.SnackbarConfiguration.ShowCloseIcon = true;
            config.SnackbarConfiguration.VisibleStateDuration = 3000;
            config.SnackbarConfiguration.HideTransitionDuration = 500;
            config.SnackbarConfiguration.ShowTransitionDuration = 500;
            // Later assignments overwrite earlier ones, so a snackbar stays visible for 800 ms;
            // the transition values are the same both times.
            config.SnackbarConfiguration.VisibleStateDuration = 800;
            config.SnackbarConfiguration.HideTransitionDuration = 500;
            config.SnackbarConfiguration.ShowTransitionDuration = 500;
            config.SnackbarConfiguration.SnackbarVariant = Variant.Filled;
        });

        builder.Services.AddOptions();
        builder.Services.AddAuthorizationCore();
        builder.Services.AddScoped<LocalStorageService>();
        builder.Services.AddScoped<CurrentUser>();
        // Named client whose base address comes from the WebApiAddress setting; the settings fetch
        // below uses it, while unnamed factory clients do not get this base address.
        builder.Services.AddHttpClient("WebAPI", client => client.BaseAddress = new Uri(builder.Configuration["WebApiAddress"]));
        // The plain HttpClient points at the app's own origin.
        builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
        // The settings are fetched after Build, so they are registered here and handed out once
        // the fetch below has stored them.
        AppOptions appOpts = null;
        builder.Services.AddSingleton(sp => appOpts);

        var host = builder.Build();
        var storageService = host.Services.GetRequiredService<LocalStorageService>();
        var httpClientFactory = host.Services.GetRequiredService<IHttpClientFactory>();
        var client = httpClientFactory.CreateClient("WebAPI");
        // Awaited before RunAsync so components taking AppOptions receive the fetched settings; a
        // failed or non-success response throws here and the app does not start.
        appOpts = await client.GetFromJsonAsync<AppOptions>("/api/tx/appset");
        await host.RunAsync();
    }
}
