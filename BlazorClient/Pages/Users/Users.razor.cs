/*
 * Renders the /users page in C# rather than markup. On initialization it fetches the user list as
 * JSON over HTTP into the users field, and BuildRenderTree draws a heading plus a loading message,
 * an empty message or a MudBlazor table, depending on that field. Each table row gets cells for
 * id, email and gil, an inventory button that navigates to that user's inventory route, and edit
 * and delete buttons. Edit and delete open MudBlazor dialogs with the row's values; when a dialog
 * closes without being canceled, the list is fetched again and the page re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Microsoft.AspNetCore.Components.Routing;
using System.Net.Http.Json;

namespace BlazorClient.Pages.Users
{
    [Route("/users")]
    public class Users : ComponentBase
    {
        /// <summary>
        /// Stays null until the initial fetch finishes, which BuildRenderTree takes as the loading
        /// state; it is replaced wholesale after each uncanceled edit or delete dialog.
        /// </summary>
        private List<User> users;

        [Inject]
        private HttpClient httpClient { get; set; }

        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "h3");
            builder.OpenComponent<MudIcon>(1);
            builder.AddAttribute(2, "Icon", Icons.Material.Filled.Person);
            builder.AddAttribute(3, "Size", Size.Large);
            builder.CloseComponent();
            builder.AddContent(4, " Users");
            builder.CloseElement();

            // Null and empty are kept apart so that a finished fetch returning no users shows a
            // message instead of an empty table.
            if (users == null)
            {
                builder.AddMarkupContent(5, "<p>Loading...</p>");
            }
            else if (users.Count == 0)
            {
                builder.AddMarkupContent(6, "<p>No users found.</p>");
            }
            else
            {
                builder.OpenComponent<MudTable<User>>(7);
                builder.AddAttribute(8, "Items", users);
                builder.AddAttribute(9, "Hover", true);
                builder.AddAttribute(10, "Breakpoint", Breakpoint.Sm);
                builder.AddAttribute(11, "LoadingProgressColor", Color.Info);
                // Casting the method groups to RenderFragment and RenderFragment<User> lets
                // MudTable call them for the header row and once for each item in Items.
                builder.AddAttribute(12, "HeaderContent", (RenderFragment)RenderHeader);
                builder.AddAttribute(13, "RowTemplate", (RenderFragment<User>)RenderRow);
                builder.CloseComponent();
            }
        }

        private static void RenderHeader(RenderTreeBuilder builder)
        {
            // Each title becomes one header cell; the loop reuses sequence numbers 0 to 2 on every
            // pass, because sequence numbers mark a position in the source, not a running count.
            foreach (var title in new[] { "Id", "Email", "Gill", "Inventory", "Action" })
            {
                builder.OpenComponent<MudTh>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, title)));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Builds one fragment per row, and the lambdas capture context so that each button's
        /// callback acts on its own row's user.
        /// </summary>
        private RenderFragment RenderRow(User context) => builder =>
        {
            AddCell(builder, "id", content => content.AddContent(0, context.Id));
            AddCell(builder, "Email", content => content.AddContent(0, context.Email));
            AddCell(builder, "Gill", content => content.AddContent(0, context.Gil));
            // Clicking navigates to the inventory route built from this row's Id.
            AddCell(builder, "Inventory", content => AddButton(content, Color.Primary, Icons.Material.Filled.Inventory, "Show",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _nav.NavigateTo($"/inventory/{context.Id}")), ""));
            AddCell(builder, "Action", content =>
            {
                AddButton(content, Color.Primary, Icons.Material.Filled.Edit, "Edit",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => EditAsync(context.Email, context.Id, context.Gil)));
                AddButton(content, Color.Secondary, Icons.Material.Filled.Delete, "Delete",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteUser(context.Email, context.Id)));
            });
        };

        /// <summary>
        /// DataLabel gives the column name that MudBlazor shows beside the value when the table is
        /// stacked below the Sm breakpoint.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, string label, RenderFragment content)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", label);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Href is set only when href is non-null; otherwise sequence 1 is skipped and the button
        /// has no link.
        /// </summary>
        private static void AddButton(RenderTreeBuilder builder, Color color, string icon, string text, EventCallback<MouseEventArgs> onClick, string href = null)
        {
            builder.OpenComponent<MudButton>(0);
            if (href != null)
            {
                builder.AddAttribute(1, "Href", href);
            }
            builder.AddAttribute(2, "Variant", Variant.Filled);
            builder.AddAttribute(3, "StartIcon", icon);
            builder.AddAttribute(4, "Color", color);
            // The callbacks are created with the page as receiver, so the page re-renders after
            // each handler completes.
            builder.AddAttribute(5, "onclick", onClick);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            users = await httpClient.GetFromJsonAsync<List<User>>("http://host.docker.internal:5002/users");
        }

        async Task DeleteUser(string Email, Guid Id)
        {
            var parameters = new DialogParameters
            {
                 {"id", Id},
                 {"email", Email}
            };

            var options = new DialogOptions { CloseOnEscapeKey = true };
            var dialog = await DialogService.ShowAsync<DeleteUserDialog>("Delete", parameters, options);
            // Awaiting Result suspends this method until the user closes the dialog.
            var result = await dialog.Result;

            // Only an uncanceled close triggers a refetch; StateHasChanged then redraws the table
            // with the new list.
            if (!result.Canceled)
            {
                users = await httpClient.GetFromJsonAsync<List<User>>("http://host.docker.internal:5002/users");
                StateHasChanged();
            }
        }

        async Task EditAsync(string Email, Guid Id, int Gil)
        {
            // These parameters bind by property expression, so a renamed dialog property breaks
            // the build instead of failing silently at runtime.
            var parameters = new DialogParameters<EditUserDialog>();
            parameters.Add(x => x.ContentText, "");
            parameters.Add(x => x.ButtonText, "Save");
            parameters.Add(x => x.Email, Email);
            parameters.Add(x => x.id, Id);
            parameters.Add(x => x.Gil, Gil);
            parameters.Add(x => x.Color, Color.Info);

            var dialog = await DialogService.ShowAsync<EditUserDialog>("Edit User", parameters);
            var result = await dialog.Result;

            if (!result.Canceled)
            {
                users = await httpClient.GetFromJsonAsync<List<User>>("http://host.docker.internal:5002/users");
                StateHasChanged();
            }
        }

        /// <summary>
        /// Used by the inventory buttons built in RenderRow.
        /// </summary>
        [Inject] NavigationManager _nav{ get; set; }
    }
}
