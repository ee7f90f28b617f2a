/*
 * Keeps an observable list of storage data from the shared data handler, loaded at construction
 * and again on each refresh.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;
using PRIVINEX.Services;

namespace PRIVINEX.Models;

public partial class StorageModel : ObservableRecipient
{
    private readonly DataHandler _dataHandler;
    [ObservableProperty] private ObservableCollection<StorageData> _storage;

    public StorageModel()
    {
        _dataHandler = DataHandler.Instance;
        Storage = [];
        // The refresh starts without being awaited, so the constructor returns with an empty list
        // and any fetch exception is not observed here.
        _ = RefreshAsync();
    }

    public async Task RefreshAsync()
    {
        Storage.Clear();

        var incomingStorage = await _dataHandler.FetchStorageData();
        Storage = new ObservableCollection<StorageData>(incomingStorage);
    }
}
