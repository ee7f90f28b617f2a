using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using PRIVINEX.ViewModels;

namespace PRIVINEX.Views.Layers;

public partial class GridBakedLayer : UserControl
{
    public GridBakedLayer()
    {
        InitializeComponent();
    }

    private void OnGridPressed(object? sender, PointerPressedEventArgs args)
    {
        // Clicks are ignored without a MapViewModel data context.
        if (sender is Image img && DataContext is MapViewModel vm)
        {
            // GET THE CLICK: "Where did you tap on the image pixels?"
            var pos = args.GetPosition(img);
            // Position is image-relative, so the 30-pixel canvas offset is already excluded.
            vm.HandleGridClickAt(pos);
        }
    }
}
