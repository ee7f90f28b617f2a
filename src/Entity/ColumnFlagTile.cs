/*
 * A tile holding observable column location data at a given offset; it does not override Layer.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;

namespace PRIVINEX.Entity;

public partial class ColumnFlagTile : Tile
{
    [ObservableProperty] private ColumnLocationData _cld;

    public ColumnFlagTile(float topOffset, float leftOffset, ColumnLocationData cld) : base(topOffset, leftOffset)
    {
        Cld = cld;
    }
}
