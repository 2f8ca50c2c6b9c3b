/*
 * A MudBlazor dialog whose render tree is built in code: it shows the e-mail and Gil passed in as
 * parameters, writes each edit straight back into those properties, and on the confirm button PUTs
 * both values to the users service. A failed PUT shows an error snackbar and leaves the dialog
 * open; a successful one shows a success snackbar and closes it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using MudBlazor;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace BlazorClient.Pages.Users
{
    /// <summary>
    /// Dialog that edits a user's e-mail and Gil and PUTs them to the users service by id.
    /// </summary>
    public class EditUserDialog : ComponentBase
    {
        /// <summary>
        /// Supplied by the dialog that hosts this component; Cancel and Submit end the dialog
        /// through it.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IHttpClientFactory ClientFactory { get; set; }

        [Parameter] public string ContentText { get; set; }
        [Parameter] public string ButtonText { get; set; }
        [Parameter] public string Email { get; set; }
        [Parameter] public Guid id { get; set; }
        [Parameter] public int Gil { get; set; }
        [Parameter] public Color Color { get; set; }

        /// <summary>
        /// Blazor's diff relies on each sequence number staying fixed at its call site, so a new
        /// call added here needs its own literal number, not a computed one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudText>(2);
                content.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, ContentText)));
                content.CloseComponent();
                content.OpenComponent<MudTextField<string>>(5);
                content.AddAttribute(6, "Label", "Email");
                content.AddAttribute(7, "Value", Email);
                // The callback has this component as receiver, so after it sets Email the
                // component re-renders with the new value bound.
                content.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Email = value));
                content.CloseComponent();
                content.OpenComponent<MudNumericField<int>>(9);
                content.AddAttribute(10, "Label", "Gil");
                content.AddAttribute(11, "Value", Gil);
                content.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Gil = value));
                content.CloseComponent();
            }));
            builder.AddAttribute(13, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(14);
                actions.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(16, "ChildContent", (RenderFragment)(label => label.AddContent(17, "Cancel")));
                actions.CloseComponent();
                actions.OpenComponent<MudButton>(18);
                actions.AddAttribute(19, "Color", Color);
                actions.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(21, "ChildContent", (RenderFragment)(label => label.AddContent(22, ButtonText)));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Ends the dialog as cancelled, with no request sent.
        /// </summary>
        void Cancel() => MudDialog.Cancel();

        private async Task Submit()
        {
            try
            {
                var client = ClientFactory.CreateClient("frontend2");
                // The absolute address overrides any base address of the named client; the Guid is
                // written with hyphens, and the anonymous object serialises to lower-case email
                // and gil keys.
                var result = await client.PutAsJsonAsync("http://host.docker.internal:5002/users/" + id, new { email = Email, gil = Gil });
                if (!result.IsSuccessStatusCode)
                {
                    // Returning before Close keeps the dialog open after a non-success status, so
                    // the user can try again.
                    Snackbar.Add("Save failed", Severity.Error);
                    return;
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect navigates to the sign-in address the exception carries; returning here
                // skips the success snackbar.
                exception.Redirect();
                return;
            }

            Snackbar.Add("Saved", Severity.Success);
            MudDialog.Close();
        }
    }
}
