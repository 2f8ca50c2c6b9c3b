namespace DTOs;

/// <summary>
/// A catalog item as the catalog service sends and takes it.
/// </summary>
public class ItemDto
{
    public Guid id { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public decimal price { get; set; }
}
