/*
 * Code-behind for a map tile layer that forwards pointer presses on a tile image or a flag border
 * to the MapViewModel set as this control's DataContext. Each handler takes the Tile from the
 * sender's DataContext and does nothing if either context has another type.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using PRIVINEX.Entity;
using PRIVINEX.ViewModels;

namespace PRIVINEX.Views.Layers;

public partial class BotTileLayer : UserControl
{
    public BotTileLayer()
    {
        InitializeComponent();
    }

    private void PointerPressedHandler(object sender, PointerPressedEventArgs args)
    {
        if (sender is Image image && image.DataContext is Tile tile)
        {
            // Get the position relative to the Image control
            var position = args.GetPosition(image);
            
            // Check if the click is within the Image bounds
            if (position.X >= 0 && position.X < image.Width && 
                position.Y >= 0 && position.Y < image.Height)
            {
                if (DataContext is MapViewModel map)
                {
                    map.HandleTileClick(tile);
                }
            }
        }
    }

    /// <summary>
    /// Unlike the image handler, this one makes no bounds check, so any press on the border counts
    /// as a tile click.
    /// </summary>
    private void FlagClickHandler(object sender, PointerPressedEventArgs args)
    {
        if (sender is Border border && border.DataContext is Tile tile)
        {
            if (DataContext is MapViewModel map)
            {
                map.HandleTileClick(tile);
            }
        }
    }
}
