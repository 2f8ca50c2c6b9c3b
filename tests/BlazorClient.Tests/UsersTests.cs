/*
 * UI tests of the users page and of one user's inventory page, with the handler answering the user
 * list with two users. An edit or a delete acts on one chosen row and must be followed by a reload
 * GET. A failing request must leave its dialog open and show an error message.
 */
using System.Net;
using Bunit;
using Xunit;

namespace BlazorClient.Tests;

public class UsersTests : ClientTest
{
    private const string UsersUrl = "http://host.docker.internal:5002/users";
    private const string OtherId = "3486917f-14ba-49db-a9a4-28989c2d9426";

    public UsersTests()
    {
        // The first user, UserId, is the row that Edit picks; the second, OtherId, is the row that
        // Delete picks.
        Http.Answers[UsersUrl] = $"[{{\"id\":\"{UserId}\",\"email\":\"player1@example.com\",\"gil\":100}},{{\"id\":\"{OtherId}\",\"email\":\"player2@example.com\",\"gil\":250}}]";
    }

    [Fact]
    public void App_at_users_shows_the_users_table_inside_the_layout()
    {
        var cut = RenderAt("/users");

        // Looking only inside .mud-main-content checks that the table renders in the layout's main
        // area.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".mud-main-content tbody tr").Count));
        Assert.Contains("player2@example.com", cut.Find(".mud-main-content").TextContent);
        Assert.Equal(new[] { "GET " + UsersUrl }, Http.Sent);
    }

    [Fact]
    public void Edit_puts_email_and_gil_then_reloads_the_list()
    {
        var cut = RenderAt("/users");
        // Clicking inside WaitForAssertion retries until the list has loaded and its row buttons
        // exist.
        cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Contains("Edit")).Click());

        cut.WaitForAssertion(() => cut.FindAll(".mud-dialog input")[0].Change("new@example.com"));
        // Input 0 is the e-mail and input 1 the Gil; both are sent as one JSON body with
        // lower-case keys.
        cut.FindAll(".mud-dialog input")[1].Change("777");
        cut.WaitForAssertion(() => cut.FindAll(".mud-dialog button").First(b => b.TextContent == "Save").Click());

        // Three requests: the initial list GET, the PUT, then the reload.
        cut.WaitForAssertion(() => Assert.Equal(3, Http.Sent.Count));
        Assert.Equal($"PUT {UsersUrl}/{UserId} {{\"email\":\"new@example.com\",\"gil\":777}}", Http.Sent[1]);
        Assert.Equal("GET " + UsersUrl, Http.Sent[2]);
    }

    [Fact]
    public void Delete_deletes_by_id_then_reloads_the_list()
    {
        var cut = RenderAt("/users");
        // Last picks the second row's Delete, so the DELETE must carry OtherId, not the first
        // user's id.
        cut.WaitForAssertion(() => cut.FindAll("button").Where(b => b.TextContent.Contains("Delete")).Last().Click());

        cut.WaitForAssertion(() => cut.FindAll(".mud-dialog button").First(b => b.TextContent == "Ok").Click());

        cut.WaitForAssertion(() => Assert.Equal(3, Http.Sent.Count));
        Assert.Equal($"DELETE {UsersUrl}/{OtherId}", Http.Sent[1]);
        Assert.Equal("GET " + UsersUrl, Http.Sent[2]);
    }

    [Theory]
    [InlineData("Edit", "Save", "Save failed")]
    [InlineData("Delete", "Ok", "Delete failed")]
    public void A_dialog_whose_request_fails_says_so_and_stays_open(string row, string button, string message)
    {
        Http.Status = HttpStatusCode.InternalServerError;
        var cut = RenderAt("/users");
        cut.WaitForAssertion(() => cut.FindAll("button").Where(b => b.TextContent.Contains(row)).Last().Click());

        cut.WaitForAssertion(() => cut.FindAll(".mud-dialog button").First(b => b.TextContent == button).Click());

        cut.WaitForAssertion(() => Assert.Contains(message, cut.Markup));
        // The list GET succeeds because Status applies only to other methods, so the one failing
        // request brings the count to two.
        Assert.Equal(2, Http.Sent.Count);
        Assert.Single(cut.FindAll(".mud-dialog"));
    }

    [Fact]
    public void A_users_inventory_shows_the_email_and_items()
    {
        Http.Answers[$"{UsersUrl}/{UserId}"] = $"{{\"id\":\"{UserId}\",\"email\":\"player1@example.com\",\"gil\":100}}";
        Http.Answers[$"http://host.docker.internal:5004/items?userId={UserId}"] =
            "[{\"catalogItemId\":\"ea10565b-e7b8-4a8d-93f9-df05b2536e5f\",\"name\":\"Potion\",\"description\":\"Heals\",\"quantity\":2,\"acquiredDate\":\"2026-01-01T00:00:00+00:00\"}]";

        // The route carries the user id, which the page uses for both the user GET and the
        // inventory query.
        var cut = RenderAt($"/inventory/{UserId}");

        cut.WaitForAssertion(() => Assert.Equal("player1@example.com", cut.Find("h2").TextContent));
        var cells = cut.FindAll("tbody td");
        Assert.Equal("Potion", cells.Single(c => c.GetAttribute("data-label") == "Name").TextContent);
        Assert.Equal("2", cells.Single(c => c.GetAttribute("data-label") == "Quantity").TextContent);
    }
}
