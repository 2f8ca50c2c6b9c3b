/*
 * Checks how the stored token decides the current user. The inventory page queries by the token's
 * sub claim, and nothing is sent when there is no token. The provider turns each payload property
 * into claims.
 */
using System.Security.Claims;
using Bunit;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BlazorClient.Tests;

public class SignInTests : ClientTest
{
    [Fact]
    public void Inventory_lists_the_items_of_the_user_named_by_the_token()
    {
        SignIn($"{{\"sub\":\"{UserId}\"}}");
        Http.Answers[$"http://host.docker.internal:5004/items?userId={UserId}"] =
            "[{\"catalogItemId\":\"ea10565b-e7b8-4a8d-93f9-df05b2536e5f\",\"name\":\"Potion\",\"description\":\"Heals\",\"quantity\":2,\"acquiredDate\":\"2026-01-01T00:00:00+00:00\"}]";

        var cut = RenderAt("/inventory");

        cut.WaitForAssertion(() => Assert.Contains("Potion", cut.Find("tbody").TextContent));
        Assert.Equal(new[] { $"GET http://host.docker.internal:5004/items?userId={UserId}" }, Http.Sent);
    }

    [Fact]
    public void Inventory_without_a_signed_in_user_lists_nothing_and_sends_nothing()
    {
        // There is no SignIn here, so loose JS interop answers the storage read with null and the
        // user is anonymous.
        var cut = RenderAt("/inventory");

        cut.WaitForAssertion(() => Assert.DoesNotContain("Loading...", cut.Markup));
        Assert.Empty(cut.FindAll("tbody tr td[data-label]"));
        Assert.Empty(Http.Sent);
    }

    [Fact]
    public async Task Provider_makes_the_user_from_the_token_and_anonymous_without_one()
    {
        var provider = Context.Services.GetRequiredService<AuthenticationStateProvider>();

        var anonymous = (await provider.GetAuthenticationStateAsync()).User;
        Assert.False(anonymous.Identity!.IsAuthenticated);
        Assert.Empty(anonymous.Claims);

        // An array property yields one claim per element; the non-ASCII name checks that the
        // base64url payload is decoded as UTF-8.
        SignIn($"{{\"sub\":\"{UserId}\",\"role\":[\"Admin\",\"Player\"],\"name\":\"Bj\u00f6rn\"}}");
        // The same provider reads storage again on each call, so it sees the token stored after
        // the first call.
        var user = (await provider.GetAuthenticationStateAsync()).User;
        Assert.True(user.Identity!.IsAuthenticated);
        Assert.Equal(UserId, user.FindFirst("sub")!.Value);
        Assert.Equal("Bj\u00f6rn", user.FindFirst("name")!.Value);
        Assert.Equal(new[] { "Admin", "Player" }, user.FindAll("role").Select(c => c.Value));
    }
}
