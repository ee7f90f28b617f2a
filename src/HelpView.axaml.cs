/*
 * A window whose constructor builds its contents by loading the matching XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace PRIVINEX
{
    public partial class HelpView : Window
    {
        public HelpView()
        {
            // Fills this window from its XAML at runtime.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
