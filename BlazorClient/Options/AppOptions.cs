namespace BlazorClient.Options;

/// <summary>
/// Settings read from the WebAPI's /api/tx/appset at start.
/// </summary>
public class AppOptions
{
}
