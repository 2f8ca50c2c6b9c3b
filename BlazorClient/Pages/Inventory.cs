/*
 * Renders the inventory page and loads the signed-in user's items into it. The first render
 * happens before loading finishes, so while _items is still null the page shows only the heading
 * and a loading line. Once OnInitializedAsync stores the fetched array, Blazor renders again and
 * the MudTable appears. The user is identified by the "sub" claim of the authentication state, and
 * its value is sent as the userId query value. Header and row cells are built by two helpers that
 * each use a fixed block of sequence numbers, so callers space their starting numbers to keep
 * every frame's sequence unique.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Threading.Tasks;

namespace BlazorClient.Pages
{
    [Route("/inventory")]
    public class Inventory : ComponentBase
    {
        //Store all the items in whatever table and store the data here in
        //-an array
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }

        [Inject] private IHttpClientFactory ClientFactory { get; set; }

        /// <summary>
        /// Null means loading has not finished or ended in a token redirect; an empty array renders
        /// a table with no rows.
        /// </summary>
        private ItemDto[] _items;

        private IEnumerable<Claim> claims = Enumerable.Empty<Claim>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h1");
            builder.OpenComponent<MudIcon>(1);
            builder.AddAttribute(2, "Icon", Icons.Material.Filled.Inventory);
            builder.AddAttribute(3, "Size", Size.Large);
            builder.CloseComponent();
            builder.AddContent(4, "Inventory");
            builder.CloseElement();

            // Returning here leaves the table unopened, so frames 6 and later are absent until
            // data arrives.
            if (_items == null)
            {
                builder.AddMarkupContent(5, "<p>Loading...</p>");
                return;
            }

            builder.OpenComponent<MudTable<ItemDto>>(6);
            builder.AddAttribute(7, "Items", _items);
            builder.AddAttribute(8, "Hover", true);
            builder.AddAttribute(9, "Breakpoint", Breakpoint.Sm);
            builder.AddAttribute(10, "Color", Color.Info);
            builder.AddAttribute(11, "HeaderContent", (RenderFragment)(header =>
            {
                // Each header cell uses three sequence numbers (12, 13, 14), so the spacer takes
                // 15 and the next cell starts at 16.
                AddHeaderCell(header, 12, "Id");
                header.AddMarkupContent(15, "\r\n            ");
                AddHeaderCell(header, 16, "Name");
                header.AddMarkupContent(19, "\r\n            ");
                AddHeaderCell(header, 20, "Description");
                header.AddMarkupContent(23, "\r\n            ");
                AddHeaderCell(header, 24, "Quantity");
                header.AddMarkupContent(27, "\r\n            ");
                AddHeaderCell(header, 28, "Created Date");
            }));
            // MudTable invokes this template once per item and passes that item as context.
            builder.AddAttribute(31, "RowTemplate", (RenderFragment<ItemDto>)(context => row =>
            {
                // Each data cell uses four sequence numbers (32 to 35), so the spacer takes 36 and
                // the next cell starts at 37.
                AddDataCell(row, 32, "id", context.CatalogItemId);
                row.AddMarkupContent(36, "\r\n            ");
                AddDataCell(row, 37, "Name", context.name);
                row.AddMarkupContent(41, "\r\n            ");
                AddDataCell(row, 42, "Description", context.description);
                row.AddMarkupContent(46, "\r\n            ");
                AddDataCell(row, 47, "Quantity", context.quantity);
                row.AddMarkupContent(51, "\r\n            ");
                AddDataCell(row, 52, "Created Date", context.AcquiredDate);
            }));
            builder.CloseComponent();
        }

        private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string title)
        {
            builder.OpenComponent<MudTh>(sequence);
            // The lambda captures sequence and title, so the text frame is numbered sequence + 2
            // inside the cell's own content.
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 2, title)));
            builder.CloseComponent();
        }

        private static void AddDataCell(RenderTreeBuilder builder, int sequence, string label, object value)
        {
            builder.OpenComponent<MudTd>(sequence);
            // DataLabel names the value when the table collapses into stacked rows below the Sm
            // breakpoint set on the table.
            builder.AddAttribute(sequence + 1, "DataLabel", label);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 3, value)));
            builder.CloseComponent();
        }

        //load the array when the item starts to load
        protected override async Task OnInitializedAsync()
        {
            try
            {
                var client = ClientFactory.CreateClient("frontend2");

                var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();

                var user = authState.User;

                // FirstOrDefault returns null when the user has no "sub" claim, such as one not
                // signed in; that user names no inventory, so no request is sent and none is listed.
                var sub = user.Claims.Where(c => c.Type == "sub").FirstOrDefault();
                _items = sub == null ? new ItemDto[0] : await client.GetFromJsonAsync<ItemDto[]>("http://host.docker.internal:5004/items?userId=" + sub.Value);
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect sends the browser to sign-in; _items stays null, so the page keeps
                // showing the loading line until then.
                exception.Redirect();
            }
        }


        /// <summary>
        /// System.Net.Http.Json matches property names case-insensitively, so lowercase names such
        /// as name and quantity still bind to the response fields.
        /// </summary>
        public class ItemDto
        {
            public Guid CatalogItemId { get; set; }
            public string name { get; set; } = null!;
            public string description { get; set; } = null!;
            public decimal quantity { get; set; }
            public DateTimeOffset AcquiredDate { get; set; }
        }
    }

}
