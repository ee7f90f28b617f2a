/*
 * The sidebar's code-behind passes the control's size to the sidebar view model on each resize,
 * and a tapped status row's bot to that model's click handler. Both steps do nothing unless
 * DataContext is a BotStatusSidebarViewModel.
 */
using Avalonia.Controls;
using Avalonia.Input;
using PRIVINEX.Data;
using PRIVINEX.ViewModels;

namespace PRIVINEX;

/// <summary>The bot status sidebar: status list with summary and filters, and the error heatmap.</summary>
public partial class BotStatusSidebarView : UserControl
{
    public BotStatusSidebarView()
    {
        InitializeComponent();
        SizeChanged += (_, e) =>
        {
            if (DataContext is BotStatusSidebarViewModel viewModel)
            {
                viewModel.SidebarWidth = e.NewSize.Width;
                viewModel.SidebarHeight = e.NewSize.Height;
            }
        };
    }

    private void OnBotRowTapped(object? sender, TappedEventArgs e)
    {
        if (sender is Control { DataContext: BotData bot } && DataContext is BotStatusSidebarViewModel viewModel)
            viewModel.HandleBotStatusClick(bot);
    }
}
