using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using PRIVINEX.ViewModels;
using PRIVINEX.Entity;

namespace PRIVINEX.Views.Layers;

public partial class PodTileLayer : UserControl
{
    public PodTileLayer()
    {
        InitializeComponent();
    }
    
    // Add a pointer pressed handler that only handles clicks on the actual image
    private void PointerPressedHandler(object? sender, PointerPressedEventArgs args)
    {
        // Clicks are ignored unless they come from an Image whose data context is a Tile.
        if (sender is Image { DataContext: PRIVINEX.Entity.Tile podTile } image)
        {
            // Hit test within the Image's bounds
            var position = args.GetPosition(image);
            // Uses the declared 16x16 Width/Height, not the rendered bounds. If either is unset
            // (NaN), every comparison below is false, so no click is passed on.
            var imageSize = new Avalonia.Size(image.Width, image.Height);
            
            // Check if the click is within the Image bounds
            if (position.X >= 0 && position.X < imageSize.Width && 
                position.Y >= 0 && position.Y < imageSize.Height)
            {
                // Handle the click only if it's directly on the image
                if (DataContext is MapViewModel viewModel)
                {
                    // Forwarded only when this layer's data context is a MapViewModel.
                    viewModel.HandleTileClick(podTile);
                }
            }
        }
    }
}
