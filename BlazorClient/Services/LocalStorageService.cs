using Microsoft.JSInterop;

namespace BlazorClient.Services;

/// <summary>
/// Reads the browser's local storage through JS interop.
/// </summary>
public class LocalStorageService
{
    private readonly IJSRuntime _js;

    public LocalStorageService(IJSRuntime js) => _js = js;

    public ValueTask<string> GetItemAsync(string key) => _js.InvokeAsync<string>("localStorage.getItem", key);
}
