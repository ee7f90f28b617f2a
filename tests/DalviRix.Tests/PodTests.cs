/*
 * Tests pod tiles and column flags built from the storage map, and the opening of a pod, which
 * selects it and fills InventoryDetails side by side. It also tests the inventory window, pod
 * search through the client and through the messenger, the product heatmap, and the converters
 * that lay out inventory rows. The item bitmaps load after OpenPodAsync returns, so the tests wait
 * for them before ending.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using PRIVINEX;
using PRIVINEX.Converters;
using PRIVINEX.Entity;
using Xunit;

namespace DalviRix.Tests;

public class PodTests
{
    [AvaloniaFact]
    public async Task Storage_map_becomes_pod_tiles_and_column_flags_at_their_cells()
    {
        var client = await StandIns.StartClientAsync();
        var map = client.Map;

        Assert.Equal(12, map.ViewportTiles.Count);
        var pod = map.MapModel.GetPodTilebyId(107)!;
        var cell = map.GridTiles.Single(t => t.Data.X == 9 && t.Data.Y == 5);
        // Pod 107 takes the offsets of cell (9, 5).
        Assert.Equal((cell.TopOffset, cell.LeftOffset), (pod.TopOffset, pod.LeftOffset));
        Assert.True(pod.ShowLightEmitterRanges);
        Assert.False(map.MapModel.GetPodTilebyId(102)!.ShowLightEmitterRanges);
        // The six column flags are named in order from A to F.
        Assert.Equal("ABCDEF", string.Concat(map.ColumnFlagTiles.Select(c => c.Cld.Name)));
    }

    [AvaloniaFact]
    public async Task A_pod_click_sends_its_inventory_to_the_details_in_their_places()
    {
        var client = await StandIns.StartClientAsync();
        var details = client.InventoryDetails;
        // Pod 101's images are fetched by no other test, so they load over HTTP here; the view
        // hears of them on the UI thread.
        var onUiThread = new List<bool>();
        // Records, for each FilteredInventory change, whether it was raised on the UI thread.
        details.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(details.FilteredInventory)) onUiThread.Add(Dispatcher.UIThread.CheckAccess());
        };

        await client.Map.OpenPodAsync(client.Map.MapModel.GetPodTilebyId(101)!);
        // Waits for exactly one notification from the open.
        await StandIns.WaitUntil(() => onUiThread.Count == 1);
        Assert.True(onUiThread[0]);
        // Six items spread over three sides, and each gets its bitmap.
        Assert.Equal(6, details.InventoryItems.Count);
        Assert.All(details.InventoryItems, i => Assert.NotNull(i.InventoryBitmap));

        Assert.True(client.Map.MapModel.GetPodTilebyId(101)!.IsSelected);
        Assert.Equal("Pod: 101", details.PodLabel);
        var side0 = details.FilteredInventory.ToDictionary(i => i.Sku!);
        Assert.Equal(new[] { "SKU-1001", "SKU-1002", "SKU-1003" }, side0.Keys);
        // SKU-1002 is at row 1, column 2, and shares its row; SKU-1003 is alone in its row.
        Assert.Equal((1, 2, false), (side0["SKU-1002"].Row, side0["SKU-1002"].Col, side0["SKU-1002"].IsOnlyItemInRow));
        Assert.True(side0["SKU-1003"].IsOnlyItemInRow);

        // Sides 0 to 2, wrapping both ways.
        details.GoLeft();
        // Left from side 0 wraps to side 2, which holds one item.
        Assert.Equal((2, "SKU-1006"), (details.CurrSide, details.FilteredInventory.Single().Sku));
        details.GoRight();
        // Right twice from side 2 goes to 0 and then to 1.
        details.GoRight();
        Assert.Equal(1, details.CurrSide);
        Assert.Equal(new[] { "SKU-1004", "SKU-1005" }, details.FilteredInventory.Select(i => i.Sku));
    }

    [AvaloniaFact]
    public async Task A_pod_holding_one_item_replaces_the_previous_pod()
    {
        var client = await StandIns.StartClientAsync();
        var details = client.InventoryDetails;
        await client.Map.OpenPodAsync(client.Map.MapModel.GetPodTilebyId(103)!);
        // The test waits for pod 103's bitmaps before opening the next pod.
        await StandIns.WaitUntil(() => details.PodLabel == "Pod: 103" && details.InventoryItems.All(i => i.InventoryBitmap != null));

        await client.Map.OpenPodAsync(client.Map.MapModel.GetPodTilebyId(102)!);

        // Each bitmap is awaited, so that none is still loading when the test ends.
        await StandIns.WaitUntil(() => details.PodLabel == "Pod: 102" && details.InventoryItems[0].InventoryBitmap != null);
        // Only pod 102's single item remains, so none of pod 103's items is left over.
        var item = Assert.Single(details.InventoryItems);
        Assert.True(item.IsOnlyItemInRow);
    }

    [AvaloniaFact]
    public async Task The_inventory_window_opens_only_for_a_pod_with_items()
    {
        var client = await StandIns.StartClientAsync();
        var window = new MainWindow { DataContext = client };
        window.Show();

        await client.Map.OpenPodAsync(client.Map.MapModel.GetPodTilebyId(106)!);
        // Pod 106 has no items, so no window opens.
        Assert.Empty(window.OwnedWindows);

        await client.Map.OpenPodAsync(client.Map.MapModel.GetPodTilebyId(102)!);
        await StandIns.WaitUntil(() => client.InventoryDetails.InventoryItems.All(i => i.InventoryBitmap != null));
        // Pod 102 has items, so exactly one InventoryDetails window opens.
        Assert.IsType<InventoryDetails>(Assert.Single(window.OwnedWindows));
    }

    [AvaloniaFact]
    public async Task Search_triggers_only_the_pod_with_that_id_and_an_unknown_id_changes_nothing()
    {
        var client = await StandIns.StartClientAsync();
        var pods = client.Map.ViewportTiles;

        client.SearchText = "103";
        // SearchPod takes the id from SearchText and triggers only pod 103.
        client.SearchPod();
        Assert.Equal(new[] { 103 }, pods.Where(p => p.IsTriggered).Select(p => p.PodInformation.PodId));

        // A search event for an unknown id leaves pod 103 triggered and triggers nothing else.
        WeakReferenceMessenger.Default.Send(new SearchEvent(999));
        Assert.Equal(new[] { 103 }, pods.Where(p => p.IsTriggered).Select(p => p.PodInformation.PodId));
    }

    [AvaloniaFact]
    public async Task Product_heatmap_shows_each_racks_share_of_the_largest_sum_and_clears()
    {
        var client = await StandIns.StartClientAsync();
        var map = client.Map;

        map.ShowProductHeatmap = true;
        // The heatmap loads asynchronously; five racks carry stock.
        await StandIns.WaitUntil(() => map.ProductHeatmapTiles.Count == 5);

        var heat = map.ProductHeatmapTiles.ToDictionary(t => t.Data.Pod.PodId, t => t.Data);
        // Heat is a rack's quantity divided by the largest sum: 50 / 50 = 1.0 and 49 / 50 = 0.98.
        Assert.Equal((50, 1.0), (heat[103].Quantity, heat[103].Heat));
        Assert.Equal((49, 0.98), (heat[101].Quantity, heat[101].Heat));
        // A heatmap tile sits at its pod's left offset.
        Assert.Equal(map.MapModel.GetPodTilebyId(111)!.LeftOffset, map.ProductHeatmapTiles.Single(t => t.Data.Pod.PodId == 111).LeftOffset);

        map.ShowProductHeatmap = false;
        // Turning the heatmap off clears its tiles at once.
        Assert.Empty(map.ProductHeatmapTiles);
    }

    [Fact]
    public void Inventory_converters_span_and_colour_the_rows()
    {
        var span = new BooleanToSpanConverter();
        // true gives a span of 2, and false gives 1.
        Assert.Equal((2, 1), (span.Convert(true, typeof(int), null, null!), span.Convert(false, typeof(int), null, null!)));
        var rows = new InventoryRowToColorConverter();
        var brushes = Enumerable.Range(1, 5).Select(r => rows.Convert(r, typeof(IBrush), null, null!)).ToList();
        // Rows 1 to 5 each get a different brush.
        Assert.Equal(5, brushes.Distinct().Count());
    }
}
