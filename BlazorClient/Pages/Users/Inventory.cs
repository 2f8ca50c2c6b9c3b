/*
 * Blazor page at /inventory/{id} that shows an owner's email and a MudBlazor table of that owner's
 * items. OnInitializedAsync fetches both for the route id through a named HttpClient and stores
 * them in _items and Email. BuildRenderTree reads those fields on every render, so it shows
 * "Loading..." until the item request finishes and the re-render that follows draws the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using MudBlazor;
using Newtonsoft.Json.Linq;

namespace BlazorClient.Pages.Users
{
    /// <summary>
    /// The {id} segment binds to the id parameter property, which both requests pass on as the user
    /// identifier.
    /// </summary>
    [Route("/inventory/{id}")]
    public class Inventory : ComponentBase
    {
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject]
        private IHttpClientFactory ClientFactory { get; set; }

        /// <summary>
        /// Stays null until the item request completes, and BuildRenderTree uses that null to
        /// choose the loading message over the table.
        /// </summary>
        private ItemDto[] _items;
        /// <summary>
        /// Null until the user request returns, so the h2 renders empty on the first pass.
        /// </summary>
        private string Email;

        [Parameter]
        public string id { get; set; }

        IEnumerable<Claim> claims = Enumerable.Empty<Claim>();

        /// <summary>
        /// Each call passes a sequence number, and Blazor diffs renders by these numbers. Every
        /// call site therefore needs a fixed number that is distinct within its own builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h1");
            builder.OpenComponent<MudIcon>(1);
            builder.AddAttribute(2, "Icon", Icons.Material.Filled.Inventory2);
            builder.AddAttribute(3, "Size", Size.Large);
            builder.CloseComponent();
            builder.AddContent(4, "  Inventory");
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n");
            builder.OpenElement(6, "h2");
            builder.AddContent(7, Email);
            builder.CloseElement();

            if (_items == null)
            {
                builder.AddMarkupContent(8, "<p>Loading...</p>");
            }
            else
            {
                builder.OpenComponent<MudTable<ItemDto>>(9);
                builder.AddAttribute(10, "Items", _items);
                builder.AddAttribute(11, "Hover", true);
                builder.AddAttribute(12, "Striped", true);
                builder.AddAttribute(13, "Breakpoint", Breakpoint.Sm);
                builder.AddAttribute(14, "Elevation", 0);
                builder.AddAttribute(15, "Color", Color.Surface);
                // HeaderCell uses two sequence numbers (n and n+1), so the headers start at 0, 2,
                // 4, 6 and 8.
                builder.AddAttribute(16, "HeaderContent", (RenderFragment)(header =>
                {
                    HeaderCell(header, 0, "Id");
                    HeaderCell(header, 2, "Name");
                    HeaderCell(header, 4, "Description");
                    HeaderCell(header, 6, "Quantity");
                    HeaderCell(header, 8, "Created Date");
                }));
                // The row fragment runs once per item. RowCell uses three numbers (n to n+2), so
                // the starts step by three; Quantity at 9, for example, takes 9, 10 and 11.
                builder.AddAttribute(17, "RowTemplate", (RenderFragment<ItemDto>)(context => row =>
                {
                    RowCell(row, 0, "id", context.CatalogItemId);
                    RowCell(row, 3, "Name", context.name);
                    RowCell(row, 6, "Description", context.description);
                    RowCell(row, 9, "Quantity", context.quantity);
                    RowCell(row, 12, "Created Date", context.AcquiredDate);
                }));
                builder.CloseComponent();
            }
        }

        private static void HeaderCell(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenComponent<MudTh>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, text)));
            builder.CloseComponent();
        }

        private static void RowCell(RenderTreeBuilder builder, int sequence, string dataLabel, object value)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddAttribute(sequence + 1, "DataLabel", dataLabel);
            // Value is typed object, so AddContent renders its string form for Guid, decimal and
            // DateTimeOffset alike.
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, value)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs once after parameters are set. When it completes, Blazor re-renders with the
        /// fetched data.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {

                // Resolves the client registered under this name, so its base settings and message
                // handlers come from that registration.
                var client = ClientFactory.CreateClient("frontend2");
                var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();

                var user = authState.User;

                // Items are assigned before the user call, so the table can still show if the user
                // request then fails.
                _items = await client.GetFromJsonAsync<ItemDto[]>("http://host.docker.internal:5004/items?userId=" + id);
                var json = await client.GetStringAsync("http://host.docker.internal:5002/users/" + id);
                // The dynamic JObject exposes JSON properties by name, and reading email converts
                // the token to a string on assignment.
                dynamic data = JObject.Parse(json);

                Email = data.email;
                Console.WriteLine(data.email);

            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect sends the browser to sign in for a token. Other exceptions are not
                // caught here.
                exception.Redirect();
            }

        }

        public class UserDto
        {
            public string Id { get; set; }
            public string username { get; set; }
            public string Email { get; set; }
            public double Gil { get; set; }
            public string createdDate { get; set; }

        }
        /// <summary>
        /// GetFromJsonAsync uses web defaults with case-insensitive matching, so these mixed-case
        /// property names still bind to the JSON fields.
        /// </summary>
        public class ItemDto
        {
            public Guid CatalogItemId { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public decimal quantity { get; set; }
            public DateTimeOffset AcquiredDate { get; set; }

        }
    }
}
