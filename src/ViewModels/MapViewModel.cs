/*
 * Passes MapModel's tile collections and map size through to the map layers and forwards
 * MapModel's notifications for Data and MaxBotErrorCount. When the map data or the access level
 * changes, it redraws all grid tiles into one bitmap of MapWidth × TileSize by MapHeight ×
 * TileSize pixels, with tile images chosen by the current level. Clicks are routed by tile type:
 * bots to the sidebar, pods to an inventory fetch, other tiles out as a SelectionEvent. The pan
 * and zoom transform is stored in the selected server's ServerData and saved through
 * ConfigLoadingService, and a ServerChangeEvent reloads it.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PRIVINEX.Converters;
using PRIVINEX.Data;
using PRIVINEX.Entity;
using PRIVINEX.Models;
using PRIVINEX.Services;
using PRIVINEX.Themes;

namespace PRIVINEX.ViewModels;

/// <summary>What the map layers bind: MapModel's tiles, the layer switches, the bake of the grid and the view transform.</summary>
public partial class MapViewModel : ViewModelBase
{
    public MapModel MapModel { get; }
    public BotStatusSidebarViewModel Sidebar { get; }

    /// <summary>
    /// These return MapModel's own collection instances, so anything MapModel adds or removes
    /// reaches the bound layers with no copying here.
    /// </summary>
    public ObservableCollection<GridTile> GridTiles => MapModel.GridTiles;
    public ObservableCollection<BotTile> Bots => MapModel.BotTiles;
    public ObservableCollection<PodTile> ViewportTiles => MapModel.PodTiles;
    public ObservableCollection<ColumnFlagTile> ColumnFlagTiles => MapModel.ColumnFlagTiles;
    public ObservableCollection<DestinationTile> DestinationTiles => MapModel.DestinationTiles;
    public ObservableCollection<BotPathTile> BotPathTiles => MapModel.BotPathTiles;
    public ObservableCollection<BotErrorHeatmapTile> BotErrorHeatmapTiles => MapModel.BotErrorHeatmapTiles;
    public ObservableCollection<ProductHeatmapTile> ProductHeatmapTiles => MapModel.ProductHeatmapTiles;

    public int MapWidth => MapModel.MapWidth;
    public int MapHeight => MapModel.MapHeight;
    public int MaxBotErrorCount => MapModel.MaxBotErrorCount;
    /// <summary>
    /// Map cells become pixels at one unit per pixel, e.g. 40 columns with a TileSize of 50 give a
    /// bitmap 2000 pixels wide.
    /// </summary>
    public double BakedGridWidth => MapWidth * MapModel.TileSize;
    public double BakedGridHeight => MapHeight * MapModel.TileSize;

    /// <summary>The grid drawn once into one bitmap, station labels included.</summary>
    [ObservableProperty] private Bitmap? _bakedGridBitmap;
    /// <summary>Shows the grid as live tiles (GridTileLayer) instead of the baked bitmap.</summary>
    [ObservableProperty] private bool _useLiveGrid;
    [ObservableProperty] private bool _isEditorMode;
    [ObservableProperty] private bool _isBotsLayerActive = true;
    [ObservableProperty] private bool _isTextsLayerActive = true;
    [ObservableProperty] private bool _isRightHandDrive;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsDarkTheme))] private ThemeKey _theme;
    [ObservableProperty] private bool _showPods = true;
    [ObservableProperty] private bool _showNavigationIds;
    [ObservableProperty] private bool _showColumnFlags = true;
    [ObservableProperty] private bool _showProductHeatmap;
    [ObservableProperty] private double _translateX;
    [ObservableProperty] private double _translateY;
    [ObservableProperty] private double _scale = 1;

    public bool IsDarkTheme
    {
        // Theme's change notification also raises IsDarkTheme, so this boolean view stays in step
        // whichever of the two is set.
        get => Theme == ThemeKey.Dark;
        set => Theme = value ? ThemeKey.Dark : ThemeKey.Light;
    }

    /// <summary>
    /// Read anew on each use, so after the selected server changes, the transform methods act on
    /// the new server's data.
    /// </summary>
    private static ServerData Server => SettingsModel.Instance.SelectedServer;

    public MapViewModel(MapModel mapModel, IAccessLevelService accessLevelService) : base(accessLevelService)
    {
        MapModel = mapModel;
        Sidebar = new BotStatusSidebarViewModel(mapModel, accessLevelService);
        // The base constructor has already copied the service's level into AccessLevel, so
        // MapModel starts with the same level.
        MapModel.PodAccessLevel = AccessLevel;
        MapModel.PropertyChanged += (_, e) =>
        {
            switch (e.PropertyName)
            {
                // A new Data changes the map's size, so the four size bindings are refreshed and
                // the bitmap is drawn again at the new size.
                case nameof(MapModel.Data):
                    OnPropertyChanged(nameof(MapWidth));
                    OnPropertyChanged(nameof(MapHeight));
                    OnPropertyChanged(nameof(BakedGridWidth));
                    OnPropertyChanged(nameof(BakedGridHeight));
                    BakeGrid();
                    break;
                case nameof(MapModel.MaxBotErrorCount):
                    OnPropertyChanged(nameof(MaxBotErrorCount));
                    break;
            }
        };
        // Runs after the base class has taken the new level.
        accessLevelService.AccessLevelChanged += _ =>
        {
            // BakeGrid picks each tile's image by AccessLevel through TileConverter.ImageFor, so a
            // level change needs a fresh bitmap.
            MapModel.PodAccessLevel = AccessLevel;
            BakeGrid();
        };
        // The live grid goes on only once an editor load has succeeded, and only if editor mode is
        // still on at that moment.
        Messenger.Register<MapViewModel, EditorLoadSuccessEvent>(this, (r, _) => r.UseLiveGrid = r.IsEditorMode);
        Messenger.Register<MapViewModel, ResetTransformEvent>(this, (r, _) => r.ResetTransform());
        Messenger.Register<MapViewModel, ServerChangeEvent>(this, (r, _) => r.LoadTransform());
        // The transform saved for the selected server is applied at construction, before any pan
        // or zoom.
        LoadTransform();
    }

    partial void OnIsEditorModeChanged(bool value)
    {
        // Leaving editor mode falls back to the baked bitmap at once. Entering it does not turn
        // the live grid on here; that waits for EditorLoadSuccessEvent.
        if (!value) UseLiveGrid = false;
        Messenger.Send(new EditorModeToggleEvent(value));
    }

    partial void OnShowProductHeatmapChanged(bool value)
    {
        MapModel.ShowProductHeatmap = value;
        // Turning the heatmap on starts generation without awaiting it; turning it off empties the
        // tiles straight away.
        if (value) _ = MapModel.GenerateProductHeatmapAsync();
        else MapModel.ProductHeatmapTiles.Clear();
    }

    public void BakeGrid()
    {
        // The casts drop any fraction. With no map loaded the size is zero, and the bitmap is set
        // to null instead of drawing an empty one.
        int width = (int)BakedGridWidth, height = (int)BakedGridHeight;
        if (width <= 0 || height <= 0)
        {
            BakedGridBitmap = null;
            return;
        }

        // One bitmap pixel per map unit is what lets HandleGridClickAt read tile offsets straight
        // from click positions.
        var bitmap = new RenderTargetBitmap(new PixelSize(width, height));
        using (var context = bitmap.CreateDrawingContext())
        {
            var typeface = new Typeface(FontFamily.Default, FontStyle.Normal, FontWeight.Bold);
            foreach (var tile in GridTiles)
            {
                var cell = new Rect(tile.LeftOffset, tile.TopOffset, MapModel.TileSize, MapModel.TileSize);
                // A tile type with no image at this level leaves its cell transparent, but its
                // station text is still drawn.
                if (TileConverter.ImageFor(tile.GridType, AccessLevel) is { } image)
                    context.DrawImage(image, cell);
                if (tile.showText)
                {
                    var text = new FormattedText(tile.StationGroupId, CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight, typeface, 12, Brushes.White);
                    // Centres the label in its cell. For a cell at (100, 50) with size 50, the
                    // centre is (125, 75); a text 20 × 14 in size is drawn from (115, 68).
                    context.DrawText(text, cell.Center - new Point(text.Width / 2, text.Height / 2));
                }
            }
        }
        BakedGridBitmap = bitmap;
    }

    /// <summary>A click on the baked grid, in its pixels, reaches the grid tile under it.</summary>
    public void HandleGridClickAt(Point position)
    {
        // Bounds are inclusive at the left and top and exclusive at the right and bottom, so with
        // a TileSize of 50, x = 100 belongs to the tile at offset 100, not the one at 50. A point
        // outside every tile does nothing.
        var tile = GridTiles.FirstOrDefault(t =>
            position.X >= t.LeftOffset && position.X < t.LeftOffset + MapModel.TileSize &&
            position.Y >= t.TopOffset && position.Y < t.TopOffset + MapModel.TileSize);
        if (tile != null) HandleTileClick(tile);
    }

    public void HandleTileClick(Tile tile)
    {
        // BotTile and PodTile are matched first; any other tile type goes out as a SelectionEvent.
        switch (tile)
        {
            case BotTile bot:
                Sidebar.HandleBotStatusClick(bot.Data);
                break;
            case PodTile pod:
                _ = OpenPodAsync(pod);
                break;
            default:
                Messenger.Send(new SelectionEvent(tile));
                break;
        }
    }

    /// <summary>Selects the pod and sends out its inventory.</summary>
    public async Task OpenPodAsync(PodTile pod)
    {
        // Everything is deselected before this pod is marked, so only one pod stays selected; its
        // inventory is sent only after the fetch has finished.
        Messenger.Send(new DeselectAllEvent());
        Messenger.Send(new SelectionEvent(pod));
        MapModel.SelectedPodTile = pod;
        pod.SetSelected();
        var items = await DataHandler.Instance.FetchInventoryById(pod.PodInformation.PodId);
        Messenger.Send(new InventoryFetchedEvent(items));
    }

    /// <summary>
    /// Accepts a boxed number or a numeric string and converts it with the invariant culture; text
    /// that is not a number throws.
    /// </summary>
    public void Rotate(object mode) =>
        Messenger.Send(new RotationEvent(Convert.ToInt32(mode, CultureInfo.InvariantCulture)));

    /// <summary>
    /// Goes out through the messenger, so this instance resets through its own ResetTransformEvent
    /// handler, as any other registered MapViewModel does.
    /// </summary>
    public void ResetView() => Messenger.Send(new ResetTransformEvent());

    /// <summary>
    /// Offsets add up, e.g. (0, 0) panned by (10, -5) gives (10, -5). Nothing is saved here;
    /// SaveTransform ends the pan.
    /// </summary>
    public void Pan(double dx, double dy)
    {
        TranslateX += dx;
        TranslateY += dy;
    }

    public void Zoom(double factor)
    {
        // Zooms multiply, e.g. two steps of 1.25 from 1 give 1.5625, and each step is saved at
        // once.
        Scale *= factor;
        SaveTransform();
    }

    /// <summary>Ends a pan: the offset is saved once, not on every move.</summary>
    public void SaveTransform()
    {
        // Copies the view into the selected server's ServerData before writing it out, so the
        // saved file and SettingsModel agree.
        Server.TranslateX = TranslateX;
        Server.TranslateY = TranslateY;
        Server.Scale = Scale;
        ConfigLoadingService.SaveTransformSettings(Server);
    }

    private void ResetTransform()
    {
        // Back to no offset and a scale of 1, which is saved like any other change.
        TranslateX = 0;
        TranslateY = 0;
        Scale = 1;
        SaveTransform();
    }

    private void LoadTransform()
    {
        TranslateX = Server.TranslateX;
        TranslateY = Server.TranslateY;
        Scale = Server.Scale;
    }
}
