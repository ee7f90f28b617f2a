using Avalonia.Controls;

namespace PRIVINEX.Views.Layers;

/// <summary>Shows a grid tile's direction; GridTileLayer shows it at the Edit level.</summary>
public partial class DirectionGrid : UserControl
{
    public DirectionGrid()
    {
        InitializeComponent();
    }
}
