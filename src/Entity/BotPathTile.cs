/*
 * A tile holding one observable path node at a given offset; it does not override Layer.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;

namespace PRIVINEX.Entity;

public partial class BotPathTile : Tile
{
    [ObservableProperty] private BotPathNode _bpn;

    public BotPathTile(float topOffset, float leftOffset, BotPathNode bpn) : base(topOffset, leftOffset)
    {
        Bpn = bpn;
    }
}
