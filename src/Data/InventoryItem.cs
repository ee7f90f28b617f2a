/*
 * Inventory records read from the WMS: full items with layout fields the client fills, their
 * wrapper under "inventory", and a short form by rack that MapModel sums into the product heatmap.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using Avalonia.Media.Imaging;

namespace PRIVINEX.Data;

public class InventoryItem
{
    [JsonPropertyName("rackBarcode")] public string? RackBarcode { get; set; }
    [JsonPropertyName("sku")] public string? Sku { get; set; }
    [JsonPropertyName("quantity")] public int Quantity { get; set; }
    [JsonPropertyName("image")] public string? Image { get; set; }

    // Filled by the client from the barcode and the image URL.
    [JsonIgnore] public string? Pod { get; set; }
    [JsonIgnore] public string? PodSide { get; set; }
    /// <summary>
    /// InventoryRowToColorConverter colours only rows above 0 and cycles five brushes, so row 6
    /// gets (6-1)%5 = 0, the first brush.
    /// </summary>
    [JsonIgnore] public int Row { get; set; }
    [JsonIgnore] public int Col { get; set; }
    /// <summary>
    /// When true, BooleanToSpanConverter spans the item over both columns.
    /// </summary>
    [JsonIgnore] public bool IsOnlyItemInRow { get; set; }
    [JsonIgnore] public Bitmap? InventoryBitmap { get; set; }
}

public class InventoryData
{
    [JsonPropertyName("inventory")] public Collection<InventoryItem>? Inventory { get; set; }
}

/// <summary>Read case-insensitively, so it carries no property names.</summary>
public class InventoryItemShort
{
    /// <summary>
    /// Matched against pod ids when the product heatmap sums quantities per rack.
    /// </summary>
    public int RackId { get; set; }
    public string? Sku { get; set; }
    public int Quantity { get; set; }
}
