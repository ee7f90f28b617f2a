using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using PRIVINEX.Data;
using PRIVINEX.Entity;
using PRIVINEX.Models;
using PRIVINEX.Services;

namespace PRIVINEX.ViewModels;

/// <summary>
/// The main window's parts: the map, login, maintenance mode, server settings and the polls of the
/// bot status and the connection status.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    private readonly DispatcherTimer _pollTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    private bool _polling;

    public MapViewModel Map { get; }
    public BotStatusSidebarViewModel Sidebar => Map.Sidebar;
    public StorageHistoryModel History => Map.MapModel.StorageHistoryModel;
    public InventoryDetailsViewModel InventoryDetails { get; } = new();
    public ObservableCollection<ServerData> Servers => SettingsModel.Instance.Servers;

    /// <summary>Closes the dialog that is open on this view model.</summary>
    public Action? CloseAction { get; set; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoginCommand))] private string? _username;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoginCommand))] private string? _password;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ModeText))] private bool _isProduction = true;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private ServerData _selectedServer;
    [ObservableProperty] private string _connectionText = "Connecting...";
    [ObservableProperty] private string? _searchText;

    public string ModeText => IsProduction ? "Production" : "Maintenance";

    public string ServerName => SettingsModel.Instance.SelectedServer.Name;

    public MainWindowViewModel(IAccessLevelService accessLevelService) : base(accessLevelService)
    {
        Map = new MapViewModel(new MapModel(), accessLevelService);
        _selectedServer = SettingsModel.Instance.SelectedServer;
    }

    /// <summary>Loads the map and starts the polls.</summary>
    public void Start()
    {
        _ = Map.MapModel.LoadAsync();
        _pollTimer.Tick += async (_, _) => await PollAsync();
        _pollTimer.Start();
    }

    /// <summary>One poll: the bot status goes out as BotStatusEvent, the connection status to the status line.</summary>
    public async Task PollAsync()
    {
        if (_polling) return;
        _polling = true;
        try
        {
            var bots = await DataHandler.Instance.FetchBotData();
            if (bots != null) Messenger.Send(new BotStatusEvent(bots));

            var status = await DataHandler.Instance.FetchConnectionStatus();
            ConnectionText = !status.WmsReachable ? "WMS unreachable"
                : status.ServerConnected ? "WMS reachable, bot server connected"
                : "WMS reachable, bot server not connected";
        }
        finally
        {
            _polling = false;
        }
    }

    private bool CanLogin() => !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password);

    /// <summary>A granted login sets the level the WMS names and closes the window; a refusal changes nothing.</summary>
    [RelayCommand(CanExecute = nameof(CanLogin))]
    private async Task Login()
    {
        var level = await DataHandler.Instance.Login(Username!, Password!);
        if (level is null) return;
        AccessLevelService.AccessLevel = level.Value;
        Password = null;
        CloseAction?.Invoke();
    }

    public void HandleMaintenanceOn() => SwitchMode(false);

    public void HandleMaintenanceOff() => SwitchMode(true);

    /// <summary>Robot controls need administrative privileges, so below Admin the mode stays.</summary>
    private void SwitchMode(bool production)
    {
        if (AccessLevel < AccessLevel.Admin)
        {
            ErrorMessage = "Maintenance mode needs administrative privileges: log in as an administrator.";
            return;
        }
        ErrorMessage = null;
        IsProduction = production;
        CloseAction?.Invoke();
    }

    /// <summary>Makes the chosen server the selected one (DataHandler follows it) and reloads from it.</summary>
    public void HandleSaveSettings()
    {
        SettingsModel.Instance.SelectedServer = SelectedServer;
        OnPropertyChanged(nameof(ServerName));
        Messenger.Send(new ServerChangeEvent());
        CloseAction?.Invoke();
    }

    public void SearchPod()
    {
        if (int.TryParse(SearchText, out var podId)) Messenger.Send(new SearchEvent(podId));
    }
}
