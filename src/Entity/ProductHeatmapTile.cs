using PRIVINEX.Data;

namespace PRIVINEX.Entity;

/// <summary>A rack's summed quantity and its share, 0 to 1, of the largest rack's.</summary>
public record ProductHeat(StorageData Pod, int Quantity, double Heat);

public class ProductHeatmapTile(float topOffset, float leftOffset, ProductHeat data) : Tile(topOffset, leftOffset)
{
    public ProductHeat Data { get; } = data;

    public override int Layer => 2;
}
