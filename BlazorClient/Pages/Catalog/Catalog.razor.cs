/*
 * Backs the catalog page. It loads the item list on start and offers add, edit, delete and grant
 * actions. Each action opens a MudBlazor dialog, waits for its result and, unless it was
 * cancelled, sends one request. That request is built by CurrentUser.GetHttpRequestMessage on a
 * client from the injected factory. Add and edit pass a data object into the dialog and read back
 * the values the dialog left in it, while grant reads a GrantItemsDto returned as the dialog's
 * result data. Successful add, edit and delete reload the list through GetItems and re-render, and
 * every outcome is reported in a snackbar.
 */
#nullable disable
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using BlazorClient;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;

namespace BlazorClient.Pages.Catalog
{
    /// <summary>
    /// Holds the fields the add dialog edits; Add copies them into an ItemDto before sending.
    /// </summary>
    public class CreateItemDto
    {
        public string name { get; set; }
        public string description { get; set; }
        public decimal price { get; set; }
    }

    public class UpdateItemDto
    {
        public string name { get; set; }
        public string description { get; set; }
        public decimal price { get; set; }
    }

    /// <summary>
    /// Body of the grant request, filled from the grant dialog's result and sent as JSON by
    /// OpenGrant.
    /// </summary>
    public class GrantItemsDto
    {
        public Guid userId { get; set; }
        public Guid CatalogItemId { get; set; }
        public int quantity { get; set; }
    }

    public partial class AddDialog : ComponentBase
    {
        /// <summary>
        /// Starts as a new object so the dialog has something to bind to when no parameter is
        /// passed; Add passes its own instance and reads its fields back after the dialog closes.
        /// </summary>
        [Parameter] public CreateItemDto data { get; set; } = new CreateItemDto();
    }

    [Route("/catalog")]
    public partial class Catalog : ComponentBase
    {
        /// <summary>
        /// Loads the list before the first render so the page opens with items.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetItems();
        }

        private async Task Add()
        {
            // A fresh object per call, so values from an earlier add never prefill the dialog; the
            // dialog writes into it and the block below reads it back.
            var data = new CreateItemDto();
            DialogParameters parameters = new DialogParameters();
            parameters.Add("data", data);
            var dialog = await DialogService.ShowAsync<AddDialog>("物品", parameters);
            var result = await dialog.Result;
            // Cancelling sends nothing and leaves the list as it is.
            if (!result.Canceled)
            {
                var httpClient = httpFactory.CreateClient();
                var request = await CurrentUser.GetHttpRequestMessage(httpClient);
                // Copies the three edited fields; no id is set for a new item.
                request.Content = JsonContent.Create(new ItemDto() { name = data.name, description = data.description, price = data.price });
                var httpMessage = await httpClient.SendAsync(request);
                if (httpMessage.IsSuccessStatusCode)
                {
                    Snackbar.Add("添加成功", Severity.Success);
                    // Reloads and then forces a render so the new item shows in the list.
                    await GetItems();
                    StateHasChanged();
                }
                else
                {
                    Snackbar.Add("添加失败", Severity.Error);
                }
            }
        }

        /// <summary>
        /// Passes the row's ItemDto itself to the edit dialog and builds the body from that same
        /// object afterwards, id included, so the dialog's edits are what is sent.
        /// </summary>
        private async Task OpenEdit(ItemDto data)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("data", data);
            var dialog = await DialogService.ShowAsync<EditDialog>("", parameters);
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                var httpClient = httpFactory.CreateClient();
                var request = await CurrentUser.GetHttpRequestMessage(httpClient);
                request.Content = JsonContent.Create(new ItemDto() { id = data.id, name = data.name, description = data.description, price = data.price });
                var httpMessage = await httpClient.SendAsync(request);
                if (httpMessage.IsSuccessStatusCode)
                {
                    Snackbar.Add("修改成功", Severity.Success);
                    await GetItems();
                    StateHasChanged();
                }
                else
                {
                    Snackbar.Add("修改失败", Severity.Error);
                }
            }
        }

        /// <summary>
        /// Deletes after confirmation. The request has no body; its method is changed to DELETE
        /// and its address names the item.
        /// </summary>
        private async Task OpenDelete(ItemDto data)
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("data", data);
            var dialog = await DialogService.ShowAsync<DeleteDialog>("", parameters);
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                var httpClient = httpFactory.CreateClient();
                var request = await CurrentUser.GetHttpRequestMessage(httpClient);
                request.Method = HttpMethod.Delete;
                // Appends the item id to whatever address GetHttpRequestMessage set, so an address
                // ending in /items becomes /items/{id}.
                request.RequestUri = new Uri($"{request.RequestUri}/{data.id}");
                var httpMessage = await httpClient.SendAsync(request);
                if (httpMessage.IsSuccessStatusCode)
                {
                    Snackbar.Add("删除成功", Severity.Success);
                    await GetItems();
                    StateHasChanged();
                }
                else
                {
                    Snackbar.Add("删除失败", Severity.Error);
                }
            }
        }

        private async Task OpenGrant(ItemDto data)
        {
            DialogParameters parameters = new DialogParameters();
            // Defaults for the grant dialog: an empty Guid for the user and a quantity of 1,
            // alongside the chosen item.
            parameters.Add("uid", default(Guid));
            parameters.Add("data", data);
            parameters.Add("quantity", 1);
            var dialog = await DialogService.ShowAsync<GrantDialog>("", parameters);
            var result = await dialog.Result;
            if (!result.Canceled)
            {
                // The dialog's own result object, not the item passed in, decides the user, item
                // and quantity that are sent.
                var grant = (GrantItemsDto)result.Data;
                var httpClient = httpFactory.CreateClient();
                var request = await CurrentUser.GetHttpRequestMessage(httpClient);
                // Replaces the address from GetHttpRequestMessage with a fixed absolute one, so
                // this request ignores the address the other actions use.
                request.RequestUri = new Uri("http://host.docker.internal:5004/items");
                request.Content = JsonContent.Create(new GrantItemsDto() { userId = grant.userId, CatalogItemId = grant.CatalogItemId, quantity = grant.quantity });
                var httpMessage = await httpClient.SendAsync(request);
                if (httpMessage.IsSuccessStatusCode)
                {
                    Snackbar.Add("授予成功", Severity.Success);
                    // No reload here, since granting leaves the catalog list unchanged.
                    StateHasChanged();
                }
                else
                {
                    Snackbar.Add("授予失败", Severity.Error);
                }
            }
        }
    }
}
