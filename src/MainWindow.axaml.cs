/*
 * Hosts the map and the menus. It opens the inventory window when a fetch returns items, and it
 * sets the map cursor from messages. The map zooms on the wheel and pans while SPACE is held with
 * the left button down. The view model's translate and scale become one render matrix on the
 * canvas, rebuilt whenever any of the three changes. Escape sends a deselect-all message.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Messaging;
using PRIVINEX.Entity;
using PRIVINEX.Models;
using PRIVINEX.ViewModels;

namespace PRIVINEX;

public partial class MainWindow : Window
{
    /// <summary>
    /// Stops key repeat from resending the hand cursor while SPACE stays down.
    /// </summary>
    private bool _spaceHeld;
    /// <summary>
    /// The last pointer position of a pan in progress; null otherwise.
    /// </summary>
    private Point? _panFrom;
    /// <summary>
    /// Keeps one inventory window; a later fetch brings it to the front instead of opening another.
    /// </summary>
    private InventoryDetails? _inventoryWindow;

    public MainWindow()
    {
        InitializeComponent();
        // The weak registration keeps the messenger from holding the window alive.
        WeakReferenceMessenger.Default.Register<MainWindow, InventoryFetchedEvent>(this, (w, m) =>
        {
            if (m.InventoryItems.Count > 0) w.ShowInventory();
        });
        WeakReferenceMessenger.Default.Register<MainWindow, CursorUpdateEvent>(this, (w, m) => w.MapHost.Cursor = m.Cursor);
        // Tunnelling, so a pan starts before a tile under the pointer takes the click.
        MapHost.AddHandler(PointerPressedEvent, OnMapPressed, RoutingStrategies.Tunnel);
        MapHost.AddHandler(PointerMovedEvent, OnMapMoved, RoutingStrategies.Tunnel);
        MapHost.AddHandler(PointerReleasedEvent, OnMapReleased, RoutingStrategies.Tunnel);
        // Each notch scales by a factor of 1.1 or 1/1.1, so one notch in and one out give back the
        // same scale.
        MapHost.PointerWheelChanged += (_, e) => ViewModel?.Map.Zoom(e.Delta.Y > 0 ? 1.1 : 1 / 1.1);
        DataContextChanged += (_, _) =>
        {
            if (ViewModel is not { } viewModel) return;
            viewModel.Map.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName is nameof(MapViewModel.TranslateX) or nameof(MapViewModel.TranslateY) or nameof(MapViewModel.Scale))
                    UpdateTransform();
            };
            UpdateTransform();
        };
    }

    private MainWindowViewModel? ViewModel => DataContext as MainWindowViewModel;

    private void UpdateTransform()
    {
        var map = ViewModel!.Map;
        // Scaling from the top-left corner keeps the matrix's own origin.
        MapCanvas.RenderTransformOrigin = RelativePoint.TopLeft;
        // Scale comes before translation, so the offset is in screen pixels. At scale 2 and
        // translate (10, 0), canvas point (24, 0) lands at (58, 0).
        MapCanvas.RenderTransform = new MatrixTransform(
            Matrix.CreateScale(map.Scale, map.Scale) * Matrix.CreateTranslation(map.TranslateX, map.TranslateY));
    }

    private void ShowInventory()
    {
        if (_inventoryWindow != null)
        {
            _inventoryWindow.Activate();
            return;
        }
        _inventoryWindow = new InventoryDetails { DataContext = ViewModel!.InventoryDetails };
        _inventoryWindow.Closed += (_, _) => _inventoryWindow = null;
        _inventoryWindow.Show(this);
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            WeakReferenceMessenger.Default.Send(new DeselectAllEvent());
        }
        else if (e.Key == Key.Space && !_spaceHeld && e.Source is not TextBox)
        {
            // Checked for a first press only, and never while typing in a TextBox.
            _spaceHeld = true;
            WeakReferenceMessenger.Default.Send(new CursorUpdateEvent(new Cursor(StandardCursorType.Hand)));
        }
    }

    private void OnKeyUp(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Space || !_spaceHeld) return;
        _spaceHeld = false;
        WeakReferenceMessenger.Default.Send(new CursorUpdateEvent(Cursor.Default));
    }

    /// <summary>SPACE held and the left button down starts a pan.</summary>
    private void OnMapPressed(object? sender, PointerPressedEventArgs e)
    {
        // The map takes the focus, so SPACE and ESC reach this window after typing elsewhere.
        MapHost.Focus();
        // The focus is taken even when no pan starts.
        if (!_spaceHeld || !e.GetCurrentPoint(MapHost).Properties.IsLeftButtonPressed) return;
        _panFrom = e.GetPosition(MapHost);
        // Capture keeps move and release events on MapHost when the pointer leaves it.
        e.Pointer.Capture(MapHost);
        // Marked handled so the tile beneath does not take the press as a click.
        e.Handled = true;
    }

    private void OnMapMoved(object? sender, PointerEventArgs e)
    {
        if (_panFrom is not { } from) return;
        var to = e.GetPosition(MapHost);
        // Moves by the step since the last event, then makes this point the new base, so the steps
        // add up to the drag.
        ViewModel?.Map.Pan(to.X - from.X, to.Y - from.Y);
        _panFrom = to;
    }

    private void OnMapReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (_panFrom == null) return;
        _panFrom = null;
        e.Pointer.Capture(null);
        // The transform is saved once per pan, at release, not on each move.
        ViewModel?.Map.SaveTransform();
    }

    private async void OnLogin(object? sender, RoutedEventArgs e) =>
        await new LoginView(ViewModel!).ShowDialog(this);

    private async void OnMaintenance(object? sender, RoutedEventArgs e)
    {
        // Cleared before the dialog opens, so no old message shows in it.
        ViewModel!.ErrorMessage = null;
        await new ConfirmationWindow(ViewModel).ShowDialog(this);
    }

    private async void OnServerSettings(object? sender, RoutedEventArgs e)
    {
        var viewModel = ViewModel!;
        // The dialog opens on the server currently in use.
        viewModel.SelectedServer = SettingsModel.Instance.SelectedServer;
        var window = new ServerSettingsView { DataContext = viewModel };
        // The view model closes the dialog through this action.
        viewModel.CloseAction = window.Close;
        await window.ShowDialog(this);
    }

    private void OnHelp(object? sender, RoutedEventArgs e) => new HelpView().Show(this);

    private void OnControls(object? sender, RoutedEventArgs e) => new ControlsView().Show(this);

    private void OnExit(object? sender, RoutedEventArgs e) => Close();
}
