/*
 * Code-behind for an Avalonia user control whose layout comes from its paired XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace PRIVINEX.Views.Layers;

public partial class DestinationTileLayer : UserControl
{
    public DestinationTileLayer()
    {
        // Builds the XAML-declared content; omitting this leaves the control empty.
        InitializeComponent();
    }
}
