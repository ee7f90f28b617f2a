using System;
using Avalonia;
using Avalonia.Logging;
using Serilog;

namespace PRIVINEX;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // DataHandler, GpuService and InventoryImageStore log their failures through Serilog's static Log.
        Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    // Binding errors go to the console, so a name the XAML reads and no class holds shows at once.
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTextWriter(Console.Out, LogEventLevel.Warning, LogArea.Binding);
}
