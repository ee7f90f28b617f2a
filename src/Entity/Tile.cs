using CommunityToolkit.Mvvm.ComponentModel;

namespace PRIVINEX.Entity;

/// <summary>The base of every map tile: its offsets on the map in pixels, and its drawing layer.</summary>
public partial class Tile(float topOffset, float leftOffset) : ObservableObject
{
    [ObservableProperty] private float _topOffset = topOffset;
    [ObservableProperty] private float _leftOffset = leftOffset;

    public virtual int Layer => 1;
}
