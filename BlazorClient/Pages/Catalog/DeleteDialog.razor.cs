/*
 * Shows an item's name read-only in a MudBlazor dialog with Cancel and Ok buttons. Cancel
 * dismisses through the cascaded dialog instance. Ok sends an HTTP DELETE for the item, reports
 * the result in a snackbar and then closes the dialog. The host must set both the dialog instance
 * and the item before rendering or clicking.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using MudBlazor;
using System.Net.Http;
using System.Threading.Tasks;
using DTOs;

namespace BlazorClient.Pages.Catalog
{
    public class DeleteDialog : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed constants in source order, because Blazor's diffing
            // matches frames by them between renders.
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTextField<string>>(2);
                content.AddAttribute(3, "Label", "Name");
                // Reading data.name here throws during rendering if the item parameter was never
                // set.
                content.AddAttribute(4, "Value", data.name);
                content.AddAttribute(5, "ReadOnly", true);
                content.CloseComponent();
            }));
            builder.AddAttribute(6, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(7);
                // Passing this as the receiver makes the component re-render after the handler
                // finishes.
                actions.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, "Cancel")));
                actions.CloseComponent();
                actions.AddMarkupContent(11, "\r\n    ");
                actions.OpenComponent<MudButton>(12);
                actions.AddAttribute(13, "Color", Color.Primary);
                actions.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Ok")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Cascaded from the enclosing dialog. Both buttons rely on it, so a null value throws when
        /// either one is clicked.
        /// </summary>
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        [Parameter]
        public ItemDto data { get; set; }

        private void Cancel() => MudDialog.Cancel();

        private async Task Submit()
        {
            try
            {
                // Any exception other than the one caught below propagates out of the click
                // handler, and no snackbar is shown.
                HttpClient client = ClientFactory.CreateClient("frontend2");
                // The item id is appended to the path as it stands. An error status is reported
                // and leaves the dialog open.
                var response = await client.DeleteAsync("http://host.docker.internal:5000/items/" + data.id);
                if (!response.IsSuccessStatusCode)
                {
                    Snackbar.Add("Delete failed", Severity.Error);
                    return;
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect navigates away to obtain a token. Returning here skips the success
                // message and leaves the dialog unclosed.
                exception.Redirect();
                return;
            }
            // The snackbar and the dialog close run only once the request has succeeded.
            Snackbar.Add("Deleted", Severity.Success);

            MudDialog.Close();
        }

        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IHttpClientFactory ClientFactory { get; set; }
    }
}
