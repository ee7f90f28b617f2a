/*
 * Tests the error heatmap. The sidebar's GenerateHeatmapAsync reads error records for a date
 * range, filtered by the picked error codes and robots, and the map shows one circle per cell with
 * its count. ClearHeatmap removes the circles and resets the largest count. The error-code and
 * robot pickers fill asynchronously, so the tests wait for them before selecting. Two converters
 * scale a circle's size and colour by its count against the largest count.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using PRIVINEX.Converters;
using Xunit;

namespace DalviRix.Tests;

public class ErrorHeatmapTests
{
    [AvaloniaFact]
    public async Task Generate_counts_the_stand_ins_errors_per_cell_by_the_sidebars_filters_and_clear_removes_them()
    {
        var client = await StandIns.StartClientAsync();
        await client.PollAsync();
        var sidebar = client.Sidebar;
        var map = client.Map;
        (int, int, int)[] Circles() => map.BotErrorHeatmapTiles
            .Select(t => (t.Behmn!.X, t.Behmn.Y, t.Behmn.ErrorCount)).OrderBy(c => c).ToArray();

        // Today by default, with nothing picked: every code and robot. The times go out with colons
        // even where the culture separates hours with dots.
        var culture = CultureInfo.CurrentCulture;
        // A culture whose time separator is a dot; the finally block restores the previous culture
        // so other tests are unaffected.
        CultureInfo.CurrentCulture = new CultureInfo("") { DateTimeFormat = { TimeSeparator = "." } };
        try
        {
            await sidebar.GenerateHeatmapAsync();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // Today's errors are two at (7, 4) and one at (13, 1), so the largest count is 2.
        Assert.Equal(new[] { (7, 4, 2), (13, 1, 1) }, Circles());
        Assert.Equal(2, map.MaxBotErrorCount);
        var cell = map.GridTiles.Single(t => t.Data.X == 7 && t.Data.Y == 4);
        // A circle sits on the left offset of its grid cell.
        Assert.Equal(cell.LeftOffset, map.BotErrorHeatmapTiles.First(t => t.Behmn!.X == 7).LeftOffset);

        // The end day counts up to its last second.
        sidebar.HeatmapStartDate = DateTime.Today.AddDays(-1);
        // Start and end are the same day, and that day's errors are still counted.
        sidebar.HeatmapEndDate = DateTime.Today.AddDays(-1);
        await sidebar.GenerateHeatmapAsync();
        Assert.Equal(new[] { (2, 7, 1), (7, 4, 1), (16, 9, 1) }, Circles());

        sidebar.HeatmapStartDate = DateTime.Today.AddDays(-4);
        sidebar.HeatmapEndDate = DateTime.Today;
        // The pickers fill asynchronously: the test waits for five error codes and eight robots.
        await StandIns.WaitUntil(() => sidebar.ErrorTypeItems.Count == 5 && sidebar.BotIdItems.Count == 8);
        sidebar.ErrorTypeItems.Single(e => e.Code == 99).IsSelected = true;
        await sidebar.GenerateHeatmapAsync();
        // Over five days, code 99 alone gives four errors, all at (7, 4).
        Assert.Equal(new[] { (7, 4, 4) }, Circles());
        sidebar.BotIdItems.Single(b => b.Id == 2).IsSelected = true;
        await sidebar.GenerateHeatmapAsync();
        // Also picking robot 2 leaves one of those four errors.
        Assert.Equal(new[] { (7, 4, 1) }, Circles());
        Assert.Equal("1 type(s) selected", sidebar.ErrorTypeSummary);

        // Editor mode lays out a new grid: after a rotation the circle stands on its cell's new offsets.
        map.IsEditorMode = true;
        await StandIns.WaitUntil(() => map.UseLiveGrid);
        try
        {
            map.Rotate(4);
            var moved = map.GridTiles.Single(t => t.Data.X == 7 && t.Data.Y == 4);
            Assert.Equal((moved.TopOffset, moved.LeftOffset), (map.BotErrorHeatmapTiles[0].TopOffset, map.BotErrorHeatmapTiles[0].LeftOffset));
        }
        finally
        {
            map.Rotate(1);
        }

        // Clearing empties the circles and sets the largest count back to 0.
        sidebar.ClearHeatmap();
        Assert.Empty(map.BotErrorHeatmapTiles);
        Assert.Equal(0, map.MaxBotErrorCount);
    }

    [AvaloniaFact]
    public async Task Error_type_picker_lists_only_the_allowed_codes_and_bot_picker_selects_all_or_none()
    {
        var client = await StandIns.StartClientAsync();
        await client.PollAsync();
        var sidebar = client.Sidebar;
        await StandIns.WaitUntil(() => sidebar.ErrorTypeItems.Count > 0 && sidebar.BotIdItems.Count == 8);

        // Only five codes are offered, in ascending order, and each name starts with its code in
        // brackets.
        Assert.Equal(new[] { 12, 29, 99, 199, 299 }, sidebar.ErrorTypeItems.Select(e => e.Code));
        Assert.Equal("[99] Obstacle detected", sidebar.ErrorTypeItems[2].Name);
        sidebar.SelectAllBots();
        Assert.Equal("8 bot(s) selected", sidebar.BotIdSummary);
        sidebar.ClearBotSelection();
        // With no robot picked, the summary reads "All bots", matching the heatmap counting every
        // robot when none is picked.
        Assert.Equal("All bots", sidebar.BotIdSummary);
    }

    [AvaloniaFact]
    public void Circle_size_and_colour_scale_from_no_errors_to_the_largest_count()
    {
        var size = new BotErrorHeatmapSizeConverter();
        var colour = new BotErrorHeatmapColorConverter();
        object? Size(int count, int max) => size.Convert([count, max], typeof(double), null, null!);
        Color Colour(int count, int max) => ((ISolidColorBrush)colour.Convert([count, max], typeof(IBrush), null, null!)!).Color;

        // The size grows linearly from 8 at no errors to 24 at the largest count: 2 of 4 gives 8 +
        // 16 × 0.5 = 16. A largest count of 0 gives the smallest size.
        Assert.Equal(new object?[] { 8.0, 16.0, 24.0, 8.0 }, new[] { Size(0, 4), Size(2, 4), Size(4, 4), Size(3, 0) });
        // The colour runs from blue at no errors, through green at half, to red at the largest
        // count.
        Assert.Equal(new[] { Colors.Blue, Color.FromRgb(0, 255, 0), Colors.Red }, new[] { Colour(0, 4), Colour(2, 4), Colour(4, 4) });
    }
}
