/*
 * Keeps an observable list of stations fetched from the shared data handler, plus a map from each
 * station group id to the distinct station ids in that group. The map is built on first read and
 * cached until the next refresh discards it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;
using PRIVINEX.Services;

namespace PRIVINEX.Models;

public partial class StationModel : ObservableRecipient
{
    private readonly DataHandler _dataHandler;
    private IReadOnlyDictionary<int, IReadOnlyList<int>>? _stationGroupMap;
    [ObservableProperty] private ObservableCollection<StationData> _stations;

    public StationModel()
    {
        _dataHandler = DataHandler.Instance;
        Stations = [];
    }

    public IReadOnlyDictionary<int, IReadOnlyList<int>> StationGroupMap =>
        _stationGroupMap ??= BuildStationGroupMap();

    public async Task RefreshAsync()
    {
        // The old collection is emptied first, so the list is empty while the fetch is awaited,
        // and then a new collection replaces it.
        Stations.Clear();

        var incomingStations = await _dataHandler.FetchStationData().ConfigureAwait(true);
        Stations = new ObservableCollection<StationData>(incomingStations);
        _stationGroupMap = null;
    }

    /// <summary>
    /// Stations (group 1, id 5), (1, 5), (1, 7) give {1: [5, 7]}; Distinct drops the repeated id
    /// and first-seen order is kept.
    /// </summary>
    public IReadOnlyDictionary<int, IReadOnlyList<int>> BuildStationGroupMap()
    {
        return Stations
            .GroupBy(s => s.StationGroupId)
            .ToDictionary(
                g => g.Key,
                g => (IReadOnlyList<int>)g.Select(s => s.StationId).Distinct().ToList()
            );
    }
}
