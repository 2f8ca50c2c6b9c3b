using System.Security.Claims;
using System.Text.Json;
using BlazorClient.Services;
using Microsoft.AspNetCore.Components.Authorization;

namespace BlazorClient;

/// <summary>
/// Makes the user from the JWT that sign-in left in local storage: its payload's claims become
/// the user's claims. Checking the token's signature is the services' work, not the client's.
/// </summary>
public class ApiAuthenticationStateProvider : AuthenticationStateProvider
{
    public const string TokenKey = "authToken";

    private readonly LocalStorageService _localStorage;

    public ApiAuthenticationStateProvider(LocalStorageService localStorage) => _localStorage = localStorage;

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var token = await _localStorage.GetItemAsync(TokenKey);
        var identity = string.IsNullOrWhiteSpace(token) ? new ClaimsIdentity() : new ClaimsIdentity(ParseClaims(token), "jwt");
        return new AuthenticationState(new ClaimsPrincipal(identity));
    }

    private static IEnumerable<Claim> ParseClaims(string token)
    {
        // The payload is the token's second part, in base64url without padding.
        var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
        payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
        using var json = JsonDocument.Parse(Convert.FromBase64String(payload));
        var claims = new List<Claim>();
        foreach (var property in json.RootElement.EnumerateObject())
        {
            if (property.Value.ValueKind == JsonValueKind.Array)
                claims.AddRange(property.Value.EnumerateArray().Select(value => new Claim(property.Name, value.ToString())));
            else
                claims.Add(new Claim(property.Name, property.Value.ToString()));
        }
        return claims;
    }
}
