/*
 * Immutable records carrying store items with prices and owned quantities, plus a gil balance.
 */
namespace BlazorClient.Pages.Store;

public record StoreDto(List<StoreItemDto> Items, decimal UserGil);
public record StoreItemDto(Guid Id, string Name, string Description, decimal Price, int OwnedQuantity); 
