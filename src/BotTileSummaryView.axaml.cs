using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace PRIVINEX;

public partial class BotTileSummaryView : UserControl
{


    /// <summary>
    /// DataContext must be a BotStatusSidebarViewModel; bindings compile against that type.
    /// </summary>
    public BotTileSummaryView()
    {
        InitializeComponent();
    }
}
