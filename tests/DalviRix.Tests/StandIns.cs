using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Headless;
using CommunityToolkit.Mvvm.Messaging;
using PRIVINEX;
using PRIVINEX.Models;
using PRIVINEX.Services;
using PRIVINEX.ViewModels;
using RobotServer;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(DalviRix.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalviRix.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

/// <summary>
/// The stand-in servers on the config's two port pairs, each serving a copy of its data file that a
/// test may edit.
/// </summary>
public static class StandIns
{
    /// <summary>Every run starts from the config as shipped, whatever an earlier run saved in it.</summary>
    [ModuleInitializer]
    internal static void ResetConfig() =>
        File.Copy(Path.Combine(Source("src"), "DalviRix.dll.config"), AppContext.BaseDirectory + "DalviRix.dll.config", true);

    private static string Source(string folder)
    {
        var top = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(top, "stubs"))) top = Path.GetDirectoryName(top)!;
        return Path.Combine(top, folder);
    }

    private static readonly string _folder = Path.Combine(Path.GetTempPath(), "dalvirix-tests-" + Guid.NewGuid().ToString("N"));

    public static string DataFile { get; } = Path.Combine(_folder, "warehouse.json");

    static StandIns()
    {
        var source = Path.Combine(Source("stubs"), "RobotServer");
        Directory.CreateDirectory(Path.Combine(_folder, "images"));
        foreach (var file in Directory.GetFiles(source, "*.json")) File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)));
        foreach (var file in Directory.GetFiles(Path.Combine(source, "images"))) File.Copy(file, Path.Combine(_folder, "images", Path.GetFileName(file)));
        StandIn.Start(8090, 8083, DataFile);
        StandIn.Start(8190, 8183, Path.Combine(_folder, "warehouse-b.json"));
    }

    /// <summary>A fresh client on the first server, its map loaded; earlier clients hear no more events.</summary>
    public static async Task<MainWindowViewModel> StartClientAsync()
    {
        _ = DataFile;
        WeakReferenceMessenger.Default.Reset();
        SettingsModel.Instance.SelectedServer = SettingsModel.Instance.Servers[0];
        var client = new MainWindowViewModel(new AccessLevelService());
        await client.Map.MapModel.LoadAsync();
        return client;
    }

    /// <summary>Changes the first server's data file; the stand-in reads it on the next request.</summary>
    public static void EditData(Action<JsonObject> edit)
    {
        var data = JsonNode.Parse(File.ReadAllText(DataFile))!.AsObject();
        edit(data);
        File.WriteAllText(DataFile, data.ToJsonString());
    }

    public static async Task WaitUntil(Func<bool> condition)
    {
        for (int i = 0; i < 250 && !condition(); i++) await Task.Delay(20);
        Assert.True(condition());
    }
}
