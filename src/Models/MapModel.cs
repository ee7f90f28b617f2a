using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PRIVINEX.Data;
using PRIVINEX.Data.ApiResponses;
using PRIVINEX.Entity;
using PRIVINEX.GPU;
using PRIVINEX.Services;

namespace PRIVINEX.Models;

/// <summary>
/// The warehouse as tiles: grid, pods, bots, column flags and the overlays, each laid out by
/// GpuService in the selected server's Rotation mode. Receives the events of TileEvents.cs.
/// </summary>
public partial class MapModel : ObservableRecipient
{
    public const int TileSize = 24;

    private readonly DataHandler _dataHandler = DataHandler.Instance;
    private readonly GpuService _gpuService = new();
    private readonly Dictionary<(int X, int Y), GridTile> _gridByCell = new();
    private int _minX, _minY, _columns, _rows;
    private AccessLevel _podAccessLevel;

    public StorageModel StorageModel { get; } = new();
    public StationModel StationModel { get; } = new();
    public StorageHistoryModel StorageHistoryModel { get; } = new();

    public ObservableCollection<GridTile> GridTiles { get; } = [];
    public ObservableCollection<BotTile> BotTiles { get; } = [];
    public ObservableCollection<PodTile> PodTiles { get; } = [];
    public ObservableCollection<ColumnFlagTile> ColumnFlagTiles { get; } = [];
    public ObservableCollection<DestinationTile> DestinationTiles { get; } = [];
    public ObservableCollection<BotPathTile> BotPathTiles { get; } = [];
    public ObservableCollection<BotErrorHeatmapTile> BotErrorHeatmapTiles { get; } = [];
    public ObservableCollection<ProductHeatmapTile> ProductHeatmapTiles { get; } = [];
    /// <summary>The product heatmap switch: a load shows the new pods' heat while it is on.</summary>
    public bool ShowProductHeatmap { get; set; }

    /// <summary>The map cells as last loaded; set after the grid tiles are laid out.</summary>
    [ObservableProperty] private GridData[] _data = [];
    [ObservableProperty] private ObservableCollection<BotData> _botDataCollection = [];
    /// <summary>Never null: before any selection it is an unselected placeholder.</summary>
    [ObservableProperty] private BotTile _selectedBotTile = new(0, 0, new BotData());
    [ObservableProperty] private PodTile? _selectedPodTile;
    [ObservableProperty] private Tile? _selectedTile;
    [ObservableProperty] private bool _isEditorMode;
    /// <summary>The map's size in cells as drawn, after rotation.</summary>
    [ObservableProperty] private int _mapWidth;
    [ObservableProperty] private int _mapHeight;
    [ObservableProperty] private int _maxBotErrorCount;

    private static ServerData Server => SettingsModel.Instance.SelectedServer;

    public MapModel()
    {
        Messenger.Register<MapModel, BotStatusEvent>(this, (r, m) => r.UpdateBots(m.BotStatusJson));
        Messenger.Register<MapModel, SelectionEvent>(this, (r, m) => r.OnSelection(m.SelectedTile));
        Messenger.Register<MapModel, DeselectAllEvent>(this, (r, _) => r.DeselectAll());
        Messenger.Register<MapModel, SearchEvent>(this, (r, m) => r.SearchPod(m.PodId));
        Messenger.Register<MapModel, RotationEvent>(this, (r, m) => r.Rotate(m.rotation));
        Messenger.Register<MapModel, EditorModeToggleEvent>(this, (r, m) => _ = r.ToggleEditorModeAsync(m.EditorModeToggle));
        Messenger.Register<MapModel, ServerChangeEvent>(this, (r, m) => _ = r.LoadAsync());
    }

    /// <summary>The access level handed to every pod tile, for its image.</summary>
    public AccessLevel PodAccessLevel
    {
        get => _podAccessLevel;
        set
        {
            _podAccessLevel = value;
            foreach (var pod in PodTiles) pod.podAccessLevel = value;
        }
    }

    /// <summary>Loads everything from the selected server: map, stations, pods and column flags.</summary>
    public async Task LoadAsync()
    {
        DeselectAll();
        ClearBotErrorHeatmap();
        ProductHeatmapTiles.Clear();
        BotTiles.Clear();
        BotDataCollection = [];

        await LoadGridAsync();

        await StorageModel.RefreshAsync();
        var pods = StorageModel.Storage.ToList();
        var (podTop, podLeft) = Offsets(pods, p => p.X, p => p.Y);
        PodTiles.Clear();
        for (int i = 0; i < pods.Count; i++)
            PodTiles.Add(new PodTile(podTop[i], podLeft[i], pods[i]) { podAccessLevel = _podAccessLevel });
        if (ShowProductHeatmap) await GenerateProductHeatmapAsync();

        var columns = await _dataHandler.FetchColumnLocationData();
        var (columnTop, columnLeft) = Offsets(columns, c => c.X, c => c.Y);
        ColumnFlagTiles.Clear();
        for (int i = 0; i < columns.Length; i++)
            ColumnFlagTiles.Add(new ColumnFlagTile(columnTop[i], columnLeft[i], columns[i]));
    }

    /// <summary>Map data (editor data in editor mode) and stations become the grid tiles.</summary>
    private async Task LoadGridAsync()
    {
        var data = IsEditorMode ? await _dataHandler.FetchEditorMapData() : await _dataHandler.FetchMapData();
        await StationModel.RefreshAsync();

        if (data.Length > 0)
        {
            _minX = data.Min(d => d.X);
            _minY = data.Min(d => d.Y);
            _columns = data.Max(d => d.X) - _minX + 1;
            _rows = data.Max(d => d.Y) - _minY + 1;
        }
        else
        {
            _columns = _rows = 0;
        }
        UpdateMapSize();

        var groups = StationModel.StationGroupMap;
        var (top, left) = Offsets(data, d => d.X, d => d.Y);
        GridTiles.Clear();
        _gridByCell.Clear();
        for (int i = 0; i < data.Length; i++)
        {
            var cell = data[i];
            var tile = new GridTile(top[i], left[i], cell.GridType, cell.Rotation, cell)
            {
                StationGroupId = cell.GridType == -4
                    ? groups.Where(g => g.Value.Contains(cell.StationId)).Select(g => g.Key.ToString()).FirstOrDefault()
                    : null
            };
            GridTiles.Add(tile);
            _gridByCell[(cell.X, cell.Y)] = tile;
        }

        Data = data;
    }

    private void UpdateMapSize()
    {
        bool turned = Server.Rotation is 2 or 4;
        MapWidth = turned ? _rows : _columns;
        MapHeight = turned ? _columns : _rows;
    }

    /// <summary>Pixel offsets of the given cells in the current map size, computed in one GpuService batch.</summary>
    private (float[] Top, float[] Left) Offsets<T>(IReadOnlyList<T> items, Func<T, int> x, Func<T, int> y)
    {
        var top = new float[items.Count];
        var left = new float[items.Count];
        if (items.Count == 0 || _columns == 0) return (top, left);

        _gpuService.ComputeOffsets(
            items.Select(i => (float)x(i)).ToArray(), items.Select(i => (float)y(i)).ToArray(),
            top, left, _minX, _minY, TileSize, MapWidth * TileSize, MapHeight * TileSize, Server.Rotation);
        return (top, left);
    }

    private void Place<T>(IList<T> tiles, Func<T, int> x, Func<T, int> y) where T : Tile
    {
        var (top, left) = Offsets(tiles.ToList(), x, y);
        for (int i = 0; i < tiles.Count; i++)
        {
            tiles[i].TopOffset = top[i];
            tiles[i].LeftOffset = left[i];
        }
    }

    /// <summary>Saves the new mode and lays every tile out again in it.</summary>
    private void Rotate(int rotation)
    {
        Server.Rotation = rotation;
        ConfigLoadingService.SaveRotation(Server);
        Relayout();
    }

    private void Relayout()
    {
        UpdateMapSize();
        Place(GridTiles, t => t.Data.X, t => t.Data.Y);
        PlaceOverGrid();
        OnPropertyChanged(nameof(Data));
    }

    /// <summary>Lays out every tile over the grid again in the current mode and map extent.</summary>
    private void PlaceOverGrid()
    {
        Place(PodTiles, t => t.PodInformation.X, t => t.PodInformation.Y);
        Place(BotTiles, t => t.Data!.X, t => t.Data!.Y);
        Place(ColumnFlagTiles, t => t.Cld.X, t => t.Cld.Y);
        Place(DestinationTiles, t => t.Data.X, t => t.Data.Y);
        Place(BotPathTiles, t => t.Bpn.X, t => t.Bpn.Y);
        Place(ProductHeatmapTiles, t => t.Data.Pod.X, t => t.Data.Pod.Y);
        // Heatmap tiles read their grid tile's offsets, which raise nothing on them: renew them on the current grid.
        var heatmap = BotErrorHeatmapTiles.ToList();
        BotErrorHeatmapTiles.Clear();
        foreach (var tile in heatmap)
            if (_gridByCell.TryGetValue((tile.Behmn!.X, tile.Behmn.Y), out var cell))
                BotErrorHeatmapTiles.Add(new BotErrorHeatmapTile(cell, tile.Behmn));
    }

    private async Task ToggleEditorModeAsync(bool editorMode)
    {
        IsEditorMode = editorMode;
        // LoadGridAsync has laid out the grid, sized the map and raised Data already.
        await LoadGridAsync();
        PlaceOverGrid();
        if (editorMode) Messenger.Send(new EditorLoadSuccessEvent());
    }

    /// <summary>Moves the bot tiles to the polled status: one tile per robot.</summary>
    private void UpdateBots(BotStatusApiResponse status)
    {
        var bots = status.Data.Where(b => b != null).ToList();
        var (top, left) = Offsets(bots, b => b.X, b => b.Y);
        var tiles = BotTiles.ToDictionary(t => t.Data!.RobotId);
        for (int i = 0; i < bots.Count; i++)
        {
            if (tiles.Remove(bots[i].RobotId, out var tile))
                tile.UpdateBotTile(top[i], left[i], bots[i]);
            else
                BotTiles.Add(new BotTile(top[i], left[i], bots[i]));
        }
        foreach (var gone in tiles.Values) BotTiles.Remove(gone);

        BotDataCollection = new ObservableCollection<BotData>(bots);
        if (SelectedBotTile.IsSelected) _ = UpdateSelectedBotDestination(SelectedBotTile);
    }

    public BotTile? GetBotTilebyId(int botId) => BotTiles.FirstOrDefault(t => t.Data?.RobotId == botId);

    public PodTile? GetPodTilebyId(int podId) => PodTiles.FirstOrDefault(t => t.PodInformation.PodId == podId);

    /// <summary>Marks the bot's destination cell and shows the path the bot server gives.</summary>
    public async Task UpdateSelectedBotDestination(BotTile botTile)
    {
        var bot = botTile.Data;
        if (bot == null) return;

        DestinationTiles.Clear();
        if (_gridByCell.TryGetValue((bot.DestX, bot.DestY), out var destination))
            DestinationTiles.Add(new DestinationTile(destination.TopOffset, destination.LeftOffset, destination.Data, bot.RobotId));

        var path = await _dataHandler.FetchBotPath(bot.RobotId);
        BotPathTiles.Clear();
        // The bot may have been deselected while the path was on its way.
        if (!botTile.IsSelected) return;
        foreach (var node in path)
        {
            if (_gridByCell.TryGetValue((node.X, node.Y), out var cell))
                BotPathTiles.Add(new BotPathTile(cell.TopOffset, cell.LeftOffset, node));
        }
    }

    private void OnSelection(Tile? tile)
    {
        SelectedTile = tile;
        switch (tile)
        {
            case BotTile { Data: { } bot }:
                _ = StorageHistoryModel.FetchBot(bot.RobotId);
                break;
            case PodTile pod:
                _ = StorageHistoryModel.FetchPod(pod.PodInformation.PodId);
                break;
        }
    }

    private void DeselectAll()
    {
        SelectedBotTile.Deselect();
        SelectedPodTile?.Deselect();
        SelectedPodTile = null;
        SelectedTile = null;
        DestinationTiles.Clear();
        BotPathTiles.Clear();
    }

    /// <summary>Triggers the pod with that id and clears the others; an unknown id changes nothing.</summary>
    private void SearchPod(int podId)
    {
        if (GetPodTilebyId(podId) == null) return;
        foreach (var pod in PodTiles) pod.IsTriggered = pod.PodInformation.PodId == podId;
    }

    public async Task GenerateBotErrorHeatmapAsync(DateTime? startDate, DateTime? endDate,
        IEnumerable<int>? errorCodes, IEnumerable<int>? botIds)
    {
        var nodes = await _dataHandler.FetchBotErrorHeatmapAsync(startDate, endDate, errorCodes: errorCodes, botIds: botIds);
        BotErrorHeatmapTiles.Clear();
        foreach (var node in nodes)
        {
            if (_gridByCell.TryGetValue((node.X, node.Y), out var cell))
                BotErrorHeatmapTiles.Add(new BotErrorHeatmapTile(cell, node));
        }
        MaxBotErrorCount = nodes.Count == 0 ? 0 : nodes.Max(n => n.ErrorCount);
    }

    public void ClearBotErrorHeatmap()
    {
        BotErrorHeatmapTiles.Clear();
        MaxBotErrorCount = 0;
    }

    /// <summary>Each rack's summed quantity, as a share of the largest sum, over its pod.</summary>
    public async Task GenerateProductHeatmapAsync()
    {
        var items = await _dataHandler.FetchAllInventoryShortAsync();
        var sums = items.GroupBy(i => i.RackId).ToDictionary(g => g.Key, g => g.Sum(i => i.Quantity));
        int max = sums.Count == 0 ? 0 : sums.Values.Max();

        ProductHeatmapTiles.Clear();
        if (max <= 0) return;
        foreach (var pod in PodTiles)
        {
            if (sums.TryGetValue(pod.PodInformation.PodId, out var quantity))
                ProductHeatmapTiles.Add(new ProductHeatmapTile(pod.TopOffset, pod.LeftOffset,
                    new ProductHeat(pod.PodInformation, quantity, (double)quantity / max)));
        }
    }
}
