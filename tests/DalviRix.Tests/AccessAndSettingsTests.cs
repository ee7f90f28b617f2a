using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using Avalonia.Headless.XUnit;
using PRIVINEX.Converters;
using PRIVINEX.Data;
using PRIVINEX.Models;
using Xunit;

namespace DalviRix.Tests;

public class AccessAndSettingsTests
{
    [AvaloniaFact]
    public async Task Login_runs_with_both_fields_sets_the_level_the_WMS_names_and_a_refusal_changes_nothing()
    {
        var client = await StandIns.StartClientAsync();
        // closed records whether CloseAction fired, which is the test's only sign that a login was
        // accepted.
        bool closed = false;
        client.CloseAction = () => closed = true;

        client.Username = "admin";
        // With only the username filled in, the command stays disabled; setting the password is
        // what enables it.
        Assert.False(client.LoginCommand.CanExecute(null));
        client.Password = "wrong";
        Assert.True(client.LoginCommand.CanExecute(null));
        await client.LoginCommand.ExecuteAsync(null);
        // A refused login leaves the level at Default and does not call CloseAction; the tuple
        // checks both in one assertion.
        Assert.Equal((AccessLevel.Default, false), (client.AccessLevel, closed));

        client.Username = "editor";
        client.Password = "editor";
        await client.LoginCommand.ExecuteAsync(null);
        Assert.Equal((AccessLevel.Edit, true), (client.AccessLevel, closed));
        // An accepted level reaches the map and also every pod tile, so views bound to either
        // follow the same level.
        Assert.Equal(AccessLevel.Edit, client.Map.AccessLevel);
        Assert.All(client.Map.ViewportTiles, pod => Assert.Equal(AccessLevel.Edit, pod.podAccessLevel));
    }

    [AvaloniaFact]
    public async Task Maintenance_mode_switches_from_Admin_up_and_is_refused_below()
    {
        var client = await StandIns.StartClientAsync();
        bool closed = false;
        client.CloseAction = () => closed = true;

        // No login has happened yet, so the level is Default and the switch is refused: production
        // stays on, nothing closes, and an ErrorMessage is set.
        client.HandleMaintenanceOn();
        Assert.Equal((true, false), (client.IsProduction, closed));
        Assert.NotNull(client.ErrorMessage);

        client.Username = "admin";
        client.Password = "admin";
        await client.LoginCommand.ExecuteAsync(null);
        // The successful login has already set closed, so it is reset here to tell whether
        // HandleMaintenanceOn itself calls CloseAction.
        closed = false;
        client.HandleMaintenanceOn();
        // From Admin the switch succeeds: production is off, CloseAction fires, and the earlier
        // error message is cleared.
        Assert.Equal((false, true, null), (client.IsProduction, closed, client.ErrorMessage));
        client.HandleMaintenanceOff();
        Assert.Equal("Production", client.ModeText);
    }

    [Fact]
    public void Access_levels_show_a_layer_from_the_named_level_up()
    {
        var visible = new AccessLevelVisibilityConverter();
        // The needed level goes in as the converter parameter, written in lower case.
        bool Shows(AccessLevel level, string needed) => (bool)visible.Convert(level, typeof(bool), needed, null!)!;

        // Edit ranks above Admin: a layer needing "admin" shows for Admin and Edit, and one
        // needing "edit" shows only for Edit.
        Assert.Equal(new[] { false, true, true }, new[] { AccessLevel.Default, AccessLevel.Admin, AccessLevel.Edit }.Select(l => Shows(l, "admin")));
        Assert.Equal(new[] { false, false, true }, new[] { AccessLevel.Default, AccessLevel.Admin, AccessLevel.Edit }.Select(l => Shows(l, "edit")));
    }

    [AvaloniaFact]
    public async Task Saving_the_second_server_loads_its_map_pods_and_columns()
    {
        var client = await StandIns.StartClientAsync();
        try
        {
            client.SelectedServer = client.Servers[1];
            // Servers[1] is the second configured server; saving the settings makes the client
            // load that server's map.
            client.HandleSaveSettings();

            // The map loads asynchronously, so the test waits for the second server's two column
            // flags before it reads the map size.
            await StandIns.WaitUntil(() => client.Map.ColumnFlagTiles.Count == 2);
            // A 12 by 7 grid gives 12 × 7 = 84 tiles.
            Assert.Equal((12, 7, 84), (client.Map.MapWidth, client.Map.MapHeight, client.Map.GridTiles.Count));
            Assert.Equal(new[] { "7", "8" }, client.Map.GridTiles.Where(t => t.showText).Select(t => t.StationGroupId));
            Assert.Equal(new[] { 201, 202 }, client.Map.ViewportTiles.Select(p => p.PodInformation.PodId));
            // Bots come from polling, not from the map load, so a poll is needed before the bot
            // ids can be checked.
            await client.PollAsync();
            Assert.Equal(new[] { 21, 22 }, client.Map.Bots.Select(b => b.Data!.RobotId));
        }
        finally
        {
            // Restores the first server on the shared settings singleton, so later tests start on
            // it.
            SettingsModel.Instance.SelectedServer = client.Servers[0];
        }
    }

    [AvaloniaFact]
    public async Task Status_line_tells_whether_the_WMS_is_reachable_and_the_bot_server_connected()
    {
        var client = await StandIns.StartClientAsync();
        await client.PollAsync();
        Assert.Equal("WMS reachable, bot server connected", client.ConnectionText);

        StandIns.EditData(d => d["botServerConnected"] = false);
        try
        {
            await client.PollAsync();
            Assert.Equal("WMS reachable, bot server not connected", client.ConnectionText);
        }
        finally
        {
            StandIns.EditData(d => d["botServerConnected"] = true);
        }

        // Binding to port 0 lets the OS choose a free port, and stopping the listener leaves
        // nothing listening on it, so a server pointed there cannot be reached.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        try
        {
            SettingsModel.Instance.SelectedServer = new ServerData { Name = "Stopped", BotPort = freePort, WmsPort = freePort };
            // With the WMS unreachable, the status reads only "WMS unreachable" and has no
            // bot-server part.
            await client.PollAsync();
            Assert.Equal("WMS unreachable", client.ConnectionText);
        }
        finally
        {
            SettingsModel.Instance.SelectedServer = client.Servers[0];
        }
    }

    /// <summary>
    /// Reads the first Server element of the config file beside the test assembly, where the map
    /// writes its view state.
    /// </summary>
    private static XElement SavedServer() =>
        XDocument.Load(AppDomain.CurrentDomain.BaseDirectory + "DalviRix.dll.config").Descendants("Server").First();

    [AvaloniaFact]
    public async Task Pan_zoom_reset_and_rotation_are_saved_in_the_config()
    {
        var client = await StandIns.StartClientAsync();
        var map = client.Map;
        try
        {
            map.Pan(40, -15);
            // SaveTransform writes the pan; the Zoom that follows also shows up in the file
            // without a second SaveTransform call.
            map.SaveTransform();
            map.Zoom(2);
            Assert.Equal(("40", "-15", "2"), ((string)SavedServer().Attribute("TranslateX")!,
                (string)SavedServer().Attribute("TranslateY")!, (string)SavedServer().Attribute("Scale")!));

            // ResetView sets the identity transform and also writes it to the config.
            map.ResetView();
            Assert.Equal((0.0, 0.0, 1.0), (map.TranslateX, map.TranslateY, map.Scale));
            Assert.Equal("0", (string)SavedServer().Attribute("TranslateX")!);

            // Rotate takes the mode as a string here and as an int in the finally block.
            map.Rotate("4");
            Assert.Equal("4", (string)SavedServer().Attribute("Rotation")!);
            // Mode 4 swaps the axes, so the 20 by 12 map becomes 12 wide and 20 high.
            Assert.Equal((12, 20), (map.MapWidth, map.MapHeight));
            // Mode 4 puts x down the map from the top: cell x 0 on the first row, x 19 on the last.
            Assert.Equal(0f, map.GridTiles.First(t => t.Data.X == 0).TopOffset);
            // With 24-pixel tiles, x 19 lies 19 × 24 = 456 pixels from the top.
            Assert.Equal(19f * 24, map.GridTiles.First(t => t.Data.X == 19).TopOffset);
            var bot = map.ViewportTiles.Single(p => p.PodInformation.PodId == 107);
            // Pod 107 stands on cell (9, 5), so after the turn its top is 9 × 24 = 216 and its
            // left is 5 × 24 = 120.
            Assert.Equal((9f * 24, 5f * 24), (bot.TopOffset, bot.LeftOffset));
            // The baked bitmap is 12 × 24 = 288 pixels wide and 20 × 24 = 480 pixels high.
            Assert.Equal(new Avalonia.PixelSize(288, 480), map.BakedGridBitmap!.PixelSize);
        }
        finally
        {
            // Returns to mode 1 and the identity view, and ResetView also rewrites the saved
            // values.
            map.Rotate(1);
            map.ResetView();
        }
    }

    [AvaloniaFact]
    public async Task Editor_mode_loads_the_editor_map_into_the_live_grid_and_back()
    {
        var client = await StandIns.StartClientAsync();
        var map = client.Map;

        map.IsEditorMode = true;
        // Turning on editor mode starts an asynchronous load of the editor map, which ends with
        // the live grid in use.
        await StandIns.WaitUntil(() => map.UseLiveGrid);
        Assert.True(map.MapModel.IsEditorMode);
        // The editor map has 240 cells, and cell (1, 2) carries a grid rotation of 2.
        Assert.Equal(240, map.GridTiles.Count);
        Assert.Equal(2, map.GridTiles.Single(t => t.Data.X == 1 && t.Data.Y == 2).GridRotation);

        map.IsEditorMode = false;
        // UseLiveGrid drops at once when editor mode is turned off, while the model's own flag
        // clears later, hence the wait.
        Assert.False(map.UseLiveGrid);
        await StandIns.WaitUntil(() => !map.MapModel.IsEditorMode);
    }

    [Fact]
    public void Grid_and_pod_images_follow_the_access_level()
    {
        // Image index 0 gives no grid image.
        Assert.Null(TileConverter.ImageFor(0, AccessLevel.Admin));
        // Pod image keys: Edit without the flag is 2, Edit with it is 1, and Admin without it is
        // 0.
        Assert.Equal((2, 1, 0), (PodTileConverter.ImageKey(AccessLevel.Edit, false),
            PodTileConverter.ImageKey(AccessLevel.Edit, true), PodTileConverter.ImageKey(AccessLevel.Admin, false)));
    }
}
