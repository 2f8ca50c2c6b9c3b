/*
 * Sends the edited catalog item back to the server and closes the dialog once the server accepts
 * it. Submit copies the editable fields from the bound item into an update object and PUTs it,
 * through the named HTTP client, to the items endpoint with the item's id in the path. A success
 * shows a message and closes the dialog. A missing access token sends the user into the
 * authentication redirect instead. Cancel dismisses the dialog with a cancelled result.
 */
using BlazorClient.Pages.Catalog;
using MudBlazor;

using System.Net.Http.Json;

using Newtonsoft.Json;
using System;
using Microsoft.AspNetCore.Components;
using System.Net.Http;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace BlazorClient.Pages.Catalog;

    public partial class EditDialog
    {
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set;} = default!;
        [Parameter]
        public ItemDto data { get; set;} = default!;
        [Inject]
        private ISnackbar Snackbar { get; set;} = default!;

        [Inject]
        private IHttpClientFactory ClientFactory { get; set;} = default!;
        private void Cancel()
        {
            MudDialog.Cancel();
        }

        async Task Submit()
        {
            try
            {
                // Only name, price and description go in the body; the item's id travels in the
                // URL path instead.
                UpdateItemDto update = new UpdateItemDto();
                update.name = data.name;
                update.price = data.price;
                update.description = data.description;
                HttpClient client = ClientFactory.CreateClient("frontend2");
                HttpResponseMessage response = await client.PutAsJsonAsync($"http://host.docker.internal:5000/items/{data.id}", update);
                // An error status is reported and leaves the dialog open.
                if (!response.IsSuccessStatusCode)
                {
                    Snackbar.Add("Submit failed", Severity.Error);
                    return;
                }
            }
            catch (AccessTokenNotAvailableException exception)
            {
                // Redirect starts token acquisition, and the return keeps the success message and
                // the close from running.
                exception.Redirect();
                return;
            }

            // Reached only when the PUT returned a success status code.
            Snackbar.Add("Submit", Severity.Success);
            MudDialog.Close();
        }
    }
