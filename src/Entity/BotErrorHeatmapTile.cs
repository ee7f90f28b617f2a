/*
 * Pairs a heatmap node with the grid tile it belongs to, takes its position from that tile and is
 * drawn at layer 3.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;


namespace PRIVINEX.Entity;

public partial class BotErrorHeatmapTile(GridTile gridTile, BotErrorHeatmapNode node) : ObservableObject
{
    [ObservableProperty] BotErrorHeatmapNode? _behmn = node;

    public GridTile GridTile { get; } = gridTile;

    public float TopOffset => GridTile.TopOffset;
    public float LeftOffset => GridTile.LeftOffset;

    public int Layer => 3;
}
