/*
 * An observable bot tile drawn at layer 2 that can be moved, given new data and selected or
 * deselected in place instead of being replaced.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;

namespace PRIVINEX.Entity;

public partial class BotTile(float topOffset, float leftOffset, BotData bd) : Tile(topOffset, leftOffset)
{
    [ObservableProperty] private int _botType;

    [ObservableProperty] private BotData? _data = bd;

    [ObservableProperty] private bool _isSelected = false;

    public override int Layer => 2;

    /// <summary>
    /// Reuses this instance rather than creating a new tile; the Data assignment raises its own
    /// change notification through the generated setter.
    /// </summary>
    public void UpdateBotTile(float topOffset, float leftOffset, BotData bd)
    {
        TopOffset = topOffset;
        LeftOffset = leftOffset;
        Data = bd;
    }

    public void SetSelected()
    {
        IsSelected = true;
    }

    public void Deselect()
    {
        IsSelected = false;
    }
}
