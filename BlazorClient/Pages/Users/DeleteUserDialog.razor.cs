/*
 * Confirms and performs the deletion of one user inside a MudDialog. The opener supplies id and
 * email as parameters, and email is shown read-only so the person deleting sees whom they are
 * removing. The dialog instance arrives as a cascading parameter, so the component works only when
 * shown through MudBlazor's dialog service. Cancel closes with a cancelled result, while Ok sends
 * a DELETE for id and closes only on success.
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
    public class DeleteUserDialog : ComponentBase
    {
        /// <summary>
        /// Set by the dialog service's cascading value; Cancel and Close act on it to end the
        /// dialog and hand a result to the opener.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private IHttpClientFactory ClientFactory { get; set; }

        [Parameter] public Guid id { get; set; }
        [Parameter] public string email { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTextField<string>>(2);
                content.AddAttribute(3, "Label", "Name");
                content.AddAttribute(4, "Value", email);
                content.AddAttribute(5, "ReadOnly", true);
                content.CloseComponent();
            }));
            builder.AddAttribute(6, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<MudButton>(7);
                // Passing this as the receiver makes the component re-render after the handler
                // runs.
                actions.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddAttribute(9, "ChildContent", (RenderFragment)(label => label.AddContent(10, "Cancel")));
                actions.CloseComponent();
                actions.AddMarkupContent(11, "\r\n    ");
                actions.OpenComponent<MudButton>(12);
                actions.AddAttribute(13, "Color", Color.Primary);
                actions.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(15, "ChildContent", (RenderFragment)(label => label.AddContent(16, "Ok")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// The success message and the close happen after the try block, so they run only once the
        /// request has succeeded; an error status is reported and leaves the dialog open, and a
        /// missing token redirects to sign-in.
        /// </summary>
        private async Task Submit()
        {
            try
            {
                var client = ClientFactory.CreateClient("frontend2");
                //httpclient has a delete async method
                var result = await client.DeleteAsync("http://host.docker.internal:5002/users/" + id);
                if (!result.IsSuccessStatusCode)
                {
                    Snackbar.Add("Delete failed", Severity.Error);
                    return;
                }

            }
            catch (AccessTokenNotAvailableException exception)
            {
                exception.Redirect();
                return;
            }

            Snackbar.Add("Deleted", Severity.Success);

            // Closing without data gives the opener a non-cancelled result, which it can treat as
            // confirmation that the user was removed.
            MudDialog.Close();
        }
    }
}
