using System.Net.Http.Headers;
using System.Security.Claims;
using BlazorClient.Services;

namespace BlazorClient;

/// <summary>
/// The signed-in user, and the authorised requests that pages send on that user's behalf.
/// </summary>
public class CurrentUser
{
    private readonly ApiAuthenticationStateProvider _authenticationStateProvider;
    private readonly LocalStorageService _localStorage;

    public CurrentUser(ApiAuthenticationStateProvider authenticationStateProvider, LocalStorageService localStorage)
    {
        _authenticationStateProvider = authenticationStateProvider;
        _localStorage = localStorage;
    }

    public async Task<ClaimsPrincipal> GetCurrentUser() => (await _authenticationStateProvider.GetAuthenticationStateAsync()).User;

    /// <summary>
    /// A POST to the catalog's items collection carrying the user's token; the caller sets the
    /// content, and changes the method or address where it needs another.
    /// </summary>
    public async Task<HttpRequestMessage> GetHttpRequestMessage(HttpClient httpClient)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "http://host.docker.internal:5000/items");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _localStorage.GetItemAsync(ApiAuthenticationStateProvider.TokenKey));
        return request;
    }
}
