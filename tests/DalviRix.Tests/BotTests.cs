using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Messaging;
using PRIVINEX;
using PRIVINEX.Converters;
using PRIVINEX.Data;
using PRIVINEX.Entity;
using PRIVINEX.Themes;
using Xunit;

namespace DalviRix.Tests;

public class BotTests
{
    [AvaloniaFact]
    public async Task Polled_bots_become_tiles_that_follow_the_server()
    {
        var client = await StandIns.StartClientAsync();
        await client.PollAsync();

        Assert.Equal(Enumerable.Range(1, 8), client.Map.Bots.Select(b => b.Data!.RobotId).Order());
        var bot = client.Map.MapModel.GetBotTilebyId(1)!;
        var cell = client.Map.GridTiles.Single(t => t.Data.X == 1 && t.Data.Y == 1);
        // A bot tile takes the offsets of the grid cell it stands on, here cell (1, 1).
        Assert.Equal((cell.TopOffset, cell.LeftOffset), (bot.TopOffset, bot.LeftOffset));

        StandIns.EditData(d => d["bots"]![0]!["x"] = 9);
        try
        {
            await client.PollAsync();
            var moved = client.Map.GridTiles.Single(t => t.Data.X == 9 && t.Data.Y == 1);
            Assert.Same(bot, client.Map.MapModel.GetBotTilebyId(1));
            Assert.Equal(moved.LeftOffset, bot.LeftOffset);
        }
        finally
        {
            StandIns.EditData(d => d["bots"]![0]!["x"] = 1);
        }
    }

    [AvaloniaFact]
    public async Task Sidebar_counts_and_filters_the_polled_bots()
    {
        var client = await StandIns.StartClientAsync();
        await client.PollAsync();
        var sidebar = client.Sidebar;
        // Listed reads FilteredBotData again after each flag change, and the asserts show that the
        // list follows each Show setting at once.
        int[] Listed() => sidebar.FilteredBotData.Select(b => b.RobotId).ToArray();

        // The four state counts add up to the total: 1 + 1 + 3 + 3 = 8.
        Assert.Equal(new[] { "Total: 8", "Idle: 1", "Charging: 1", "Active: 3", "Erred: 3" },
            new[] { sidebar.TotalCount, sidebar.IdleCount, sidebar.ChargingCount, sidebar.ActiveCount, sidebar.ErredCount });
        // Summary cards first, then the erred bots but the offline one.
        Assert.Equal(new[] { 6, 8 }, sidebar.SidebarItems.OfType<BotData>().Select(b => b.RobotId));
        Assert.Equal(Enumerable.Range(1, 8), Listed());

        sidebar.ShowIdle = false;
        sidebar.ShowCharging = false;
        // Turning off idle and charging drops bots 1 and 5, the one idle bot and the one charging
        // bot.
        Assert.Equal(new[] { 2, 3, 4, 6, 7, 8 }, Listed());
        sidebar.ShowActive = false;
        // Turning off Active drops bots 2, 3 and 4, which leaves the three erred bots.
        Assert.Equal(new[] { 6, 7, 8 }, Listed());
        sidebar.ShowAlerts = true;
        // ShowAlerts narrows the list to the same two bots the summary lists.
        Assert.Equal(new[] { 6, 8 }, Listed());

        sidebar.SidebarWidth = 300;
        // At a sidebar width of 300 the filters are no longer shown inline.
        Assert.False(sidebar.ShowFilterInline);
    }

    [AvaloniaFact]
    public async Task Selecting_a_bot_selects_its_pod_destination_path_and_history_and_a_second_click_clears_it()
    {
        var client = await StandIns.StartClientAsync();
        await client.PollAsync();
        var model = client.Map.MapModel;
        var bot = model.GetBotTilebyId(3)!;

        // A click on bot 3's tile selects the bot, the pod it carries and its destination cell.
        client.Map.HandleTileClick(bot);

        Assert.True(bot.IsSelected);
        Assert.Same(bot, model.SelectedBotTile);
        Assert.Equal(101, model.SelectedPodTile!.PodInformation.PodId);
        Assert.True(model.SelectedPodTile.IsSelected);
        var destination = Assert.Single(model.DestinationTiles);
        Assert.Equal((3, 10), (destination.Data.X, destination.Data.Y));
        // The path and the history arrive asynchronously, so the test waits for six path tiles and
        // two history entries.
        await StandIns.WaitUntil(() => model.BotPathTiles.Count == 6 && client.History.BotHistory.Count == 2);
        Assert.Equal(new[] { 101, 104 }, client.History.BotHistory.Select(h => h.PodId));

        // Clicking the already selected bot in the sidebar acts as the second click and clears
        // every selection.
        client.Sidebar.HandleBotStatusClick(bot.Data);

        Assert.False(bot.IsSelected);
        Assert.Null(model.SelectedPodTile);
        Assert.Empty(model.DestinationTiles);
        Assert.Empty(model.BotPathTiles);
    }

    [AvaloniaFact]
    public async Task Escape_on_the_main_window_clears_the_selection()
    {
        var client = await StandIns.StartClientAsync();
        await client.PollAsync();
        // A shown MainWindow bound to the client is needed so the key press goes through the
        // window's own key handling.
        var window = new MainWindow { DataContext = client };
        window.Show();
        client.Sidebar.HandleBotStatusClick(client.Map.MapModel.GetBotTilebyId(2)!.Data);

        window.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);

        // SelectedBotTile still holds the tile after Escape; only its IsSelected flag is cleared.
        Assert.False(client.Map.MapModel.SelectedBotTile.IsSelected);
        Assert.Empty(client.Map.MapModel.DestinationTiles);
    }

    private static BotData Bot(int taskId = 0, int lifterUp = 0, bool charging = false, int errorCode = 0) =>
        new() { TaskId = taskId, IsLifterUp = lifterUp, IsCharging = charging, ErrorCode = errorCode };

    [AvaloniaFact]
    public void Flag_colours_follow_the_help_key_with_readable_text()
    {
        var flag = new FlagColorConverter();
        var text = new FlagTextColorConverter();
        (string, IBrush) Show(BotData bot, bool selected = false, ThemeKey theme = ThemeKey.Light)
        {
            // Both converters take three values in this order: the bot, the selected flag and the
            // theme.
            object?[] values = [bot, selected, theme];
            // The flag colour is written as eight hex digits of ARGB, so a failing assert shows
            // the value.
            return ("#" + ((ISolidColorBrush)flag.Convert(values, typeof(IBrush), null, null!)!).Color.ToUInt32().ToString("x8"),
                (IBrush)text.Convert(values, typeof(IBrush), null, null!)!);
        }

        // A selected bot's colour wins over its task state, and its text is white.
        Assert.Equal(("#ffd2691e", Brushes.White), Show(Bot(taskId: 1), selected: true));
        Assert.Equal(("#ffffffff", Brushes.Black), Show(Bot()));
        Assert.Equal(("#ffffd700", Brushes.Black), Show(Bot(taskId: 1)));
        Assert.Equal(("#ff8b0000", Brushes.White), Show(Bot(taskId: 1, lifterUp: 1)));
        Assert.Equal(("#ffee82ee", Brushes.Black), Show(Bot(lifterUp: 1)));
        Assert.Equal(("#ff0000ff", Brushes.White), Show(Bot(taskId: 4, charging: true)));
        // In the dark theme an idle bot's flag differs from the white it has in the light theme.
        Assert.Equal(("#ff303030", Brushes.White), Show(Bot(), theme: ThemeKey.Dark));
    }

    [Fact]
    public void Battery_images_follow_the_help_key_ranges()
    {
        // The band edges are 0–10 → 0, 11–25 → 1, 26–50 → 2, 51–70 → 3, 71–90 → 4 and 91–100 → 5.
        Assert.Equal(new[] { 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5 },
            new[] { 0, 10, 11, 25, 26, 50, 51, 70, 71, 90, 91, 100 }.Select(BotBatteryImageConverter.ImageIndex));
    }

    [Fact]
    public void Bot_image_and_sidebar_state_put_selection_and_errors_first()
    {
        // The image key order is selection with an error 4, an error over charging 3, charging
        // over a raised lifter 2, and a lifter alone 1.
        Assert.Equal(4, BotTileConverter.ImageKey(Bot(errorCode: 12), true));
        Assert.Equal(3, BotTileConverter.ImageKey(Bot(charging: true, errorCode: 12), false));
        Assert.Equal(2, BotTileConverter.ImageKey(Bot(charging: true, lifterUp: 1), false));
        Assert.Equal(1, BotTileConverter.ImageKey(Bot(lifterUp: 1), false));
        var state = new BotSidebarColorConverter();
        // In the sidebar an error wins over charging and shows red, while a bot with no state
        // shows light grey.
        Assert.Equal(Brushes.Red, state.Convert(Bot(charging: true, errorCode: 99), typeof(IBrush), null, null!));
        Assert.Equal(Brushes.LightGray, state.Convert(Bot(), typeof(IBrush), null, null!));
        var mark = new BotSidebarSelectionConverter();
        // When the two ids are equal, the third value decides the mark.
        Assert.Equal(true, mark.Convert([3, 3, true], typeof(bool), null, null!));
        Assert.Equal(false, mark.Convert([3, 3, false], typeof(bool), null, null!));
    }
}
