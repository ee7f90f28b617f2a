/*
 * Tests the first server's map: how it loads, lays out and bakes its grid, and how a click on the
 * baked bitmap finds the tile under it. It also reads the servers from the config file, with a
 * malformed file falling back to a default, opens the help windows from the menu, and checks the
 * GPU offset computation for each of the four rotation modes. The config test overwrites the
 * shared config file and restores its shipped text in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using PRIVINEX;
using PRIVINEX.Entity;
using PRIVINEX.GPU;
using PRIVINEX.Models;
using PRIVINEX.Services;
using Xunit;

namespace DalviRix.Tests;

public class MapTests
{
    [AvaloniaFact]
    public async Task Map_loads_lays_out_and_bakes_the_grid_with_station_labels()
    {
        var client = await StandIns.StartClientAsync();
        var map = client.Map;

        // 20 × 12 = 240 cells, each 24 pixels square.
        Assert.Equal(240, map.GridTiles.Count);
        Assert.Equal((20, 12), (map.MapWidth, map.MapHeight));
        // Mode 1 mirrors x: cell (0, 0) is the top right one.
        var corner = map.GridTiles.Single(t => t.Data.X == 0 && t.Data.Y == 0);
        Assert.Equal((0f, 19f * 24), (corner.TopOffset, corner.LeftOffset));
        // Groups the labelled tiles by station; each station's label must be one group id, with
        // stations 1 and 2 in group 1 and stations 3 and 4 in group 2.
        var labels = map.GridTiles.Where(t => t.showText).GroupBy(t => t.Data.StationId)
            .ToDictionary(g => g.Key, g => g.Select(t => t.StationGroupId).Distinct().Single());
        Assert.Equal(new[] { "1", "1", "2", "2" }, new[] { labels[1], labels[2], labels[3], labels[4] });
        // The baked bitmap is 20 × 24 = 480 pixels wide and 12 × 24 = 288 pixels high.
        Assert.Equal(new PixelSize(480, 288), map.BakedGridBitmap!.PixelSize);
    }

    [AvaloniaFact]
    public async Task A_click_on_the_baked_grid_reaches_the_tile_under_it()
    {
        var client = await StandIns.StartClientAsync();
        var tile = client.Map.GridTiles.Single(t => t.Data.X == 5 && t.Data.Y == 4);

        // A point 3 pixels right of and 20 pixels below the tile's corner still lies inside the
        // 24-pixel tile.
        client.Map.HandleGridClickAt(new Point(tile.LeftOffset + 3, tile.TopOffset + 20));

        Assert.Same(tile, client.Map.MapModel.SelectedTile);
    }

    [Fact]
    public void Config_lists_both_servers_with_their_ports_and_a_malformed_one_leaves_the_default()
    {
        // LoadServers reads the config file beside the test assembly.
        var servers = ConfigLoadingService.LoadServers();

        Assert.Equal(new[] { "Warehouse A", "Warehouse B" }, servers.Select(s => s.Name));
        Assert.Equal((8190, 8183, 1.0), (servers[1].BotPort, servers[1].WmsPort, servers[1].Scale));

        var config = AppContext.BaseDirectory + "DalviRix.dll.config";
        var shipped = File.ReadAllText(config);
        // Writes truncated XML to the config file; SettingsModel then falls back to a "Default"
        // server with an empty server list.
        File.WriteAllText(config, "<configuration><Servers>");
        try
        {
            var settings = new SettingsModel();
            Assert.Equal(("Default", 0), (settings.SelectedServer.Name, settings.Servers.Count));
        }
        finally
        {
            // Restores the shipped config so the other tests read both servers again.
            File.WriteAllText(config, shipped);
        }
    }

    [AvaloniaFact]
    public void Help_menu_opens_the_guide_and_the_controls()
    {
        var window = new MainWindow();
        window.Show();

        foreach (var header in new[] { "_Guide", "_Controls" })
            window.GetLogicalDescendants().OfType<MenuItem>().Single(m => (string?)m.Header == header)
                .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

        Assert.Contains(window.OwnedWindows, w => w is HelpView);
        Assert.Contains(window.OwnedWindows, w => w is ControlsView);
        var help = window.OwnedWindows.OfType<HelpView>().Single();
        // Each image in the guide must have a loaded source.
        Assert.All(help.GetLogicalDescendants().OfType<Image>(), image => Assert.NotNull(image.Source));
    }

    [Fact]
    public void Each_rotation_mode_places_a_cell_on_its_side_of_the_map()
    {
        using var gpu = new GpuService();
        // Cells (0, 0) and (3, 1) of a 4 by 2 map, tile 10: 40 by 20, or 20 by 40 when turned.
        float[] Place(int mode, int width, int height)
        {
            var top = new float[2];
            var left = new float[2];
            // The arguments are the cells' x and y values, the output arrays, two zero offsets,
            // the tile size 10, the map's pixel width and height, and the mode.
            gpu.ComputeOffsets([0, 3], [0, 1], top, left, 0, 0, 10, width, height, mode);
            return [top[0], left[0], top[1], left[1]];
        }

        // Mode 1 mirrors x: cell (0, 0) lands at left 3 × 10 = 30, and cell (3, 1) lands at top
        // 10, left 0.
        Assert.Equal(new float[] { 0, 30, 10, 0 }, Place(1, 40, 20));
        // Mode 2 runs x up from the bottom and mirrors y: cell (0, 0) is at top 30, left 10.
        Assert.Equal(new float[] { 30, 10, 0, 0 }, Place(2, 20, 40));
        // Mode 3 mirrors y but not x: cell (0, 0) is at top 10, and cell (3, 1) is at left 30.
        Assert.Equal(new float[] { 10, 0, 0, 30 }, Place(3, 40, 20));
        // Mode 4 runs x down from the top and y to the right: cell (3, 1) is at top 30, left 10.
        Assert.Equal(new float[] { 0, 0, 30, 10 }, Place(4, 20, 40));
    }
}
