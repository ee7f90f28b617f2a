/*
 * Holds the storage history of one bot and one pod, each fetched by id through the shared data
 * handler with a "bot" or "pod" kind string. Each fetch replaces its whole collection, so the
 * other list is left untouched.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;
using PRIVINEX.Services;

namespace PRIVINEX.Models;

public partial class StorageHistoryModel : ObservableRecipient
{
    private readonly DataHandler _dataHandler;
    [ObservableProperty] private ObservableCollection<StorageHistoryData> _botHistory;

    [ObservableProperty] private ObservableCollection<StorageHistoryData> _podHistory;

    public StorageHistoryModel()
    {
        _dataHandler = DataHandler.Instance;
        BotHistory = [];
        PodHistory = [];
    }

    public async Task FetchBot(int id)
    {
        var incomingHistory = await _dataHandler.FetchHistory("bot", id);
        BotHistory = new ObservableCollection<StorageHistoryData>(incomingHistory);
    }

    public async Task FetchPod(int id)
    {
        var incomingHistory = await _dataHandler.FetchHistory("pod", id);
        PodHistory = new ObservableCollection<StorageHistoryData>(incomingHistory);
    }
}
