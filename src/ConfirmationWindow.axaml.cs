using Avalonia.Controls;
using Avalonia.Interactivity;
using PRIVINEX.Converters;
using PRIVINEX.ViewModels;
using Avalonia.Input;
using Avalonia;
using Avalonia.Markup.Xaml;

namespace PRIVINEX;

public partial class ConfirmationWindow : Window
{
    /// <summary>
    /// Without a view model the handlers below do nothing.
    /// </summary>
    public ConfirmationWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Close is handed over so the view model can dismiss this dialog.
    /// </summary>
    public ConfirmationWindow(MainWindowViewModel viewModel)
    {
        // Set the DataContext to the MainWindowViewModel
        DataContext = viewModel;

        // Assign the close action to the ViewModel
        viewModel.CloseAction = Close;

        InitializeComponent();
    }

    private void Window_KeyDown(object? sender, KeyEventArgs e)
    {
        // Check if the pressed key is the 'Enter' key
        if (e.Key == Key.Enter)
        {
            if (DataContext is MainWindowViewModel viewModel)
            {
                if(viewModel.IsProduction)
                    viewModel.HandleMaintenanceOn();
                else
                    viewModel.HandleMaintenanceOff();
            }
        }
    }

    /// <summary>
    /// Both Confirm and Try Again call this, so a retry repeats the same switch as Enter.
    /// </summary>
    private void HandleClick(object sender, RoutedEventArgs args)
    {
        // Assuming DataContext is set to MainWindowViewModel
        if (DataContext is MainWindowViewModel viewModel)
        {
            if(viewModel.IsProduction)
                viewModel.HandleMaintenanceOn();
            else
                viewModel.HandleMaintenanceOff();
        }
    }
}
