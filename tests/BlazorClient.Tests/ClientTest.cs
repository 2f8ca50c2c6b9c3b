using System.Net;
using System.Text;
using BlazorClient;
using BlazorClient.Services;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using MudBlazor.Services;
using Xunit;

namespace BlazorClient.Tests;

/// <summary>
/// The client's services registered as Program.Main registers them, with every HTTP request
/// going to a recording handler in place of the network.
/// </summary>
public abstract class ClientTest : IAsyncLifetime
{
    protected const string UserId = "635462d0-b9a3-43f5-b253-25af01da34cc";

    protected readonly BunitContext Context = new();
    protected readonly RecordingHandler Http = new();

    protected ClientTest()
    {
        Context.JSInterop.Mode = JSRuntimeMode.Loose;
        var services = Context.Services;
        services.AddScoped<ApiAuthenticationStateProvider>();
        services.AddScoped<AuthenticationStateProvider, ApiAuthenticationStateProvider>();
        services.AddMudServices();
        services.AddAuthorizationCore();
        services.AddScoped<LocalStorageService>();
        services.AddScoped<CurrentUser>();
        services.AddHttpClient();
        services.ConfigureAll<HttpClientFactoryOptions>(o => o.HttpMessageHandlerBuilderActions.Add(b => b.PrimaryHandler = Http));
        services.AddScoped(sp => new HttpClient(Http, false) { BaseAddress = new Uri("http://localhost/") });
    }

    /// <summary>
    /// Renders the app, layout and all, at the given route.
    /// </summary>
    protected IRenderedComponent<App> RenderAt(string route)
    {
        Context.Services.GetRequiredService<NavigationManager>().NavigateTo(route);
        return Context.Render<App>();
    }

    /// <summary>
    /// Stores a token for the given payload where sign-in leaves it.
    /// </summary>
    protected void SignIn(string payloadJson)
    {
        var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(payloadJson)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        Context.JSInterop.Setup<string>("localStorage.getItem", ApiAuthenticationStateProvider.TokenKey).SetResult($"eyJhbGciOiJub25lIn0.{payload}.");
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await Context.DisposeAsync();
}

/// <summary>
/// Records each request and answers a GET from <see cref="Answers"/> (404 when it has none);
/// any other method gets <see cref="Status"/>.
/// </summary>
public class RecordingHandler : HttpMessageHandler
{
    public readonly List<string> Sent = new();
    public readonly List<string> Authorizations = new();
    public readonly Dictionary<string, string> Answers = new();
    public HttpStatusCode Status = HttpStatusCode.OK;

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var body = request.Content == null ? "" : " " + await request.Content.ReadAsStringAsync(cancellationToken);
        lock (Sent)
        {
            Sent.Add($"{request.Method} {request.RequestUri}{body}");
            Authorizations.Add(request.Headers.Authorization?.ToString());
        }
        if (request.Method != HttpMethod.Get)
            return new HttpResponseMessage(Status);
        return Answers.TryGetValue(request.RequestUri!.ToString(), out var json)
            ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") }
            : new HttpResponseMessage(HttpStatusCode.NotFound);
    }
}
