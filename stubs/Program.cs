// Stand-in for the services the Blazor client calls, which can't be had here: the catalog
// (port 5000), users (5002) and inventory (5004) services and the WebAPI (5006), all on
// 127.0.0.1, over one in-memory store seeded from data.json. It keeps only the client's routes.
using System.Text.Json;
using System.Text.Json.Nodes;

// Serves one in-memory store, read once from data.json at start, on four local ports; RequireHost
// binds each route group to one port, so "/items" reaches catalog items on 5000 and inventory
// entries on 5004. Every handler that touches the store's lists locks it. An inventory read joins
// entries to catalog items, and a grant for an entry already held adds to its quantity.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddCors();
var app = builder.Build();
foreach (var port in new[] { 5000, 5002, 5004, 5006 })
    app.Urls.Add($"http://127.0.0.1:{port}");
app.UseCors(policy => policy.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader());

var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web)!;

app.MapGet("/api/tx/appset", () => store.Settings).RequireHost("*:5006");

var catalog = app.MapGroup("/items").RequireHost("*:5000");
catalog.MapGet("", () => { lock (store) return store.Items.ToList(); });
// A POST whose id names a stored item updates that item; any other creates one with a new id.
catalog.MapPost("", (Item item) =>
{
    lock (store)
    {
        var index = store.Items.FindIndex(i => i.Id == item.Id);
        if (index >= 0)
        {
            store.Items[index] = item;
            return Results.Ok(item);
        }
        var created = item with { Id = Guid.NewGuid() };
        store.Items.Add(created);
        return Results.Created($"/items/{created.Id}", created);
    }
});
catalog.MapPut("/{id:guid}", (Guid id, Item item) =>
{
    lock (store)
    {
        var index = store.Items.FindIndex(i => i.Id == id);
        if (index < 0) return Results.NotFound();
        store.Items[index] = item with { Id = id };
        return Results.NoContent();
    }
});
// DELETE is idempotent: an id that is no longer held answers success too.
catalog.MapDelete("/{id:guid}", (Guid id) => { lock (store) store.Items.RemoveAll(i => i.Id == id); return Results.NoContent(); });

var users = app.MapGroup("/users").RequireHost("*:5002");
users.MapGet("", () => { lock (store) return store.Users.ToList(); });
users.MapGet("/{id:guid}", (Guid id) => { lock (store) return store.Users.Find(u => u.Id == id) is { } user ? Results.Ok(user) : Results.NotFound(); });
users.MapPut("/{id:guid}", (Guid id, User user) =>
{
    lock (store)
    {
        var index = store.Users.FindIndex(u => u.Id == id);
        if (index < 0) return Results.NotFound();
        store.Users[index] = user with { Id = id };
        return Results.NoContent();
    }
});
users.MapDelete("/{id:guid}", (Guid id) => { lock (store) store.Users.RemoveAll(u => u.Id == id); return Results.NoContent(); });

var inventory = app.MapGroup("/items").RequireHost("*:5004");
inventory.MapGet("", (Guid userId) =>
{
    lock (store)
        return store.Inventory.Where(e => e.UserId == userId).Select(e =>
        {
            var item = store.Items.Find(i => i.Id == e.CatalogItemId);
            return new { e.CatalogItemId, item?.Name, item?.Description, e.Quantity, e.AcquiredDate };
        }).ToList();
});
inventory.MapPost("", (Grant grant) =>
{
    lock (store)
    {
        var index = store.Inventory.FindIndex(e => e.UserId == grant.UserId && e.CatalogItemId == grant.CatalogItemId);
        if (index < 0) store.Inventory.Add(new InventoryEntry(grant.UserId, grant.CatalogItemId, grant.Quantity, DateTimeOffset.UtcNow));
        else store.Inventory[index] = store.Inventory[index] with { Quantity = store.Inventory[index].Quantity + grant.Quantity };
        return Results.Ok();
    }
});

app.Run();

record Item(Guid Id, string Name, string Description, decimal Price);
record User(Guid Id, string Email, int Gil);
record InventoryEntry(Guid UserId, Guid CatalogItemId, int Quantity, DateTimeOffset AcquiredDate);
record Grant(Guid UserId, Guid CatalogItemId, int Quantity);
record Store(JsonObject Settings, List<Item> Items, List<User> Users, List<InventoryEntry> Inventory);
