/*
 * Collects a grant of a catalog item to a user and hands it back to the opening page as the
 * dialog's Ok result, with no HTTP call of its own. Cancel closes the dialog with a cancelled
 * result instead.
 */
using MudBlazor;

using System.Net.Http.Json;

using Newtonsoft.Json;
using System;
using Microsoft.AspNetCore.Components;
using System.Net.Http;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace BlazorClient.Pages.Catalog;

    public partial class GrantDialog
    {
        [CascadingParameter]
        private MudDialogInstance MudDialog { get; set;} = default!;
        [Parameter]
        public ItemDto data { get; set;} = default!;
        [Parameter]
        public Guid uid { get; set;} = default!;
        [Parameter]
        public int quantity { get; set;} = 0;
        [Inject]
        private ISnackbar Snackbar { get; set;} = default!;

        private void Cancel()
        {
            MudDialog.Cancel();
        }

        void Submit()
        {
            // The result names the user, the catalog item and the count; the page posts it as
            // the grant.
            GrantItemsDto grant = new GrantItemsDto();
            grant.userId = uid;
            grant.CatalogItemId = data.id;
            // The quantity is copied as given, with no range check, so a caller that never sets it
            // sends the default of 0.
            grant.quantity = quantity;

            Snackbar.Add("Submit", Severity.Success);
            MudDialog.Close(DialogResult.Ok(grant));
        }
    }
