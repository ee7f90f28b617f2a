/*
 * Starts the desktop app: after the XAML loads, and only under a classic desktop lifetime, it
 * builds the main view model, binds it to a new main window and starts it.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using PRIVINEX.Services;
using PRIVINEX.ViewModels;

namespace PRIVINEX;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var viewModel = new MainWindowViewModel(new AccessLevelService());
            desktop.MainWindow = new MainWindow { DataContext = viewModel };
            // Runs after DataContext is set, so the window already listens to the map's transform.
            viewModel.Start();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
