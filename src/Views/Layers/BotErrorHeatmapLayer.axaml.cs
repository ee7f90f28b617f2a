using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace PRIVINEX.Views.Layers;

/// <summary>
/// Layer for the Bot Error Heatmap.
/// </summary>
public partial class BotErrorHeatmapLayer : UserControl
{
    public BotErrorHeatmapLayer()
    {
        // Loads the XAML markup, where all bindings, converters and hit-test settings live.
        InitializeComponent();
    }
}
