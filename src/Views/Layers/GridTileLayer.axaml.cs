/*
 * Code-behind for an Avalonia control that turns pointer presses on tile images into tile clicks
 * on the map view model. A press counts only when the pressed Image holds a Tile, the point lies
 * within that image's set size, and the control's own data context is a MapViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.Layout;
using PRIVINEX.Converters;
using PRIVINEX.Entity;
using PRIVINEX.ViewModels;
using Tile = PRIVINEX.Entity.Tile;

namespace PRIVINEX.Views.Layers
{
    public partial class GridTileLayer : UserControl
    {
        public GridTileLayer()
        {
            InitializeComponent();
        }

        private void PointerPressedHandler(object? sender, PointerPressedEventArgs args)
        {
            if (sender is Image img && img.DataContext is PRIVINEX.Entity.Tile tile)
            {
                // The position is relative to the image's top-left corner, so the range from zero
                // to the width and height covers the image.
                var position = args.GetPosition(img);
                // This uses the declared Width and Height rather than the rendered bounds; if they
                // are unset (NaN), every comparison fails and no click is forwarded.
                var bounds = new Size(img.Width, img.Height);

                // Check if the click is within the image bounds
                if (position.X >= 0 && position.X < bounds.Width &&
                    position.Y >= 0 && position.Y < bounds.Height)
                {
                    if (DataContext is MapViewModel viewModel)
                    {
                        viewModel.HandleTileClick(tile);
                    }
                }

            }
        }
    }
}
