/*
 * UI tests of the catalog page, run against the recording handler and signed in with a token whose
 * payload holds only a sub claim. Each test starts from the loaded list. It then checks the exact
 * requests that one dialog sends after the first GET, whether that dialog adds, edits, deletes,
 * grants, fails or is cancelled.
 */
using System.Net;
using Bunit;
using Xunit;

namespace BlazorClient.Tests;

public class CatalogTests : ClientTest
{
    private const string ItemsUrl = "http://host.docker.internal:5000/items";
    private const string ItemId = "ea10565b-e7b8-4a8d-93f9-df05b2536e5f";

    private readonly IRenderedComponent<App> cut;

    public CatalogTests()
    {
        SignIn($"{{\"sub\":\"{UserId}\"}}");
        Http.Answers[ItemsUrl] = $"[{{\"id\":\"{ItemId}\",\"name\":\"Potion\",\"description\":\"Heals\",\"price\":5}}]";
        cut = RenderAt("/catalog");
        // The list loads asynchronously, so rendering is waited on before any test clicks.
        cut.WaitForAssertion(() => Assert.Contains("Potion", cut.Find("tbody").TextContent));
    }

    /// <summary>
    /// Inside WaitForAssertion, so it retries until the row or dialog button has rendered.
    /// </summary>
    private void Click(string selector, string text) => cut.WaitForAssertion(() => cut.FindAll(selector).First(b => b.TextContent.Trim() == text).Click());

    /// <summary>
    /// Inputs are found by position inside the open dialog; Change raises the same event a typed
    /// value would.
    /// </summary>
    private void Fill(int input, string value) => cut.WaitForAssertion(() => cut.FindAll(".mud-dialog input")[input].Change(value));

    private void AssertDone(string message, params string[] sent)
    {
        cut.WaitForAssertion(() => Assert.Contains(message, cut.Markup));
        // Every run begins with the list's GET, so the expected sequence is that GET followed by
        // the given requests.
        Assert.Equal(new[] { "GET " + ItemsUrl }.Concat(sent), Http.Sent);
    }

    [Fact]
    public void Add_posts_the_new_item_with_the_token_and_reloads()
    {
        Click("button", "Add");
        Fill(0, "Elixir");
        Fill(1, "Restores all");
        Fill(2, "50");
        Click(".mud-dialog button", "Add");

        AssertDone("添加成功",
            $"POST {ItemsUrl} {{\"id\":\"00000000-0000-0000-0000-000000000000\",\"name\":\"Elixir\",\"description\":\"Restores all\",\"price\":50}}",
            "GET " + ItemsUrl);
        // Index 1 is the POST, the request after the initial GET; it must carry the token that
        // SignIn stored as its bearer value.
        Assert.StartsWith("Bearer eyJ", Http.Authorizations[1]);
    }

    [Fact]
    public void Edit_puts_the_item_then_posts_it_with_its_id()
    {
        Click("tbody button", "Edit");
        // Only the third input, the price, changes; the dialog's confirm button reads Add in edit
        // mode too.
        Fill(2, "6");
        Click(".mud-dialog button", "Add");

        AssertDone("修改成功",
            $"PUT {ItemsUrl}/{ItemId} {{\"name\":\"Potion\",\"description\":\"Heals\",\"price\":6}}",
            $"POST {ItemsUrl} {{\"id\":\"{ItemId}\",\"name\":\"Potion\",\"description\":\"Heals\",\"price\":6}}",
            "GET " + ItemsUrl);
    }

    [Fact]
    public void Delete_deletes_the_item_by_id()
    {
        Click("tbody button", "Delete");
        Click(".mud-dialog button", "Ok");

        AssertDone("删除成功", $"DELETE {ItemsUrl}/{ItemId}", $"DELETE {ItemsUrl}/{ItemId}", "GET " + ItemsUrl);
    }

    [Fact]
    public void Grant_posts_the_dialogs_grant_once_to_the_inventory()
    {
        Click("tbody button", "Grant");
        // Inputs 3 and 4 hold the target user's id and the quantity; the grant goes to the
        // inventory service, and no reload GET follows it.
        Fill(3, "3486917f-14ba-49db-a9a4-28989c2d9426");
        Fill(4, "3");
        Click(".mud-dialog button", "Add");

        AssertDone("授予成功",
            $"POST http://host.docker.internal:5004/items {{\"userId\":\"3486917f-14ba-49db-a9a4-28989c2d9426\",\"catalogItemId\":\"{ItemId}\",\"quantity\":3}}");
    }

    [Theory]
    [InlineData("Edit", "Add", "Submit failed")]
    [InlineData("Delete", "Ok", "Delete failed")]
    public void A_dialog_whose_request_fails_says_so_and_stays_open(string row, string button, string message)
    {
        // Only non-GET requests get this status, so the list still loads and exactly one failing
        // request follows it.
        Http.Status = HttpStatusCode.InternalServerError;
        Click("tbody button", row);
        Click(".mud-dialog button", button);

        cut.WaitForAssertion(() => Assert.Contains(message, cut.Markup));
        Assert.Equal(2, Http.Sent.Count);
        Assert.Single(cut.FindAll(".mud-dialog"));
    }

    [Fact]
    public void A_cancelled_dialog_sends_nothing()
    {
        Click("button", "Add");
        Click(".mud-dialog button", "Cancel");

        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".mud-dialog")));
        Assert.Equal(new[] { "GET " + ItemsUrl }, Http.Sent);
    }
}
