/*
 * Shows a pod's inventory one side at a time. An InventoryFetchedEvent from the messenger replaces
 * the item list, records the highest side number and the pod label, and loads each item's bitmap
 * before the view is told to re-filter. GoLeft and GoRight step CurrSide through 0 to that highest
 * side and wrap around at either end.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;
using PRIVINEX.Entity;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRIVINEX.ViewModels;

public sealed class SummaryCard
{
    public string Label { get; init; } = "";
    public Bitmap? Icon { get; init; }
}

public partial class BotIdCheckItem : ObservableObject
{
    public int Id { get; }
    public BotIdCheckItem(int id) => Id = id;
    [ObservableProperty] private bool _isSelected;
}

public partial class ErrorTypeCheckItem : ObservableObject
{
    public string Name { get; }
    public int Code { get; }
    public ErrorTypeCheckItem(string name, int code) { Name = name; Code = code; }
    [ObservableProperty] private bool _isSelected;
}

public partial class InventoryDetailsViewModel : ObservableRecipient
{
    [ObservableProperty]
    private List<InventoryItem> _inventoryItems;

    [ObservableProperty]
    private int _numSides;

    /// <summary>
    /// Each change to CurrSide also raises FilteredInventory, so the view re-filters to the new
    /// side.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FilteredInventory))]
    private int _currSide;

    /// <summary>
    /// This is the highest PodSide among the current items, and it is where GoLeft and GoRight
    /// wrap. It stays 0 until the first non-empty fetch.
    /// </summary>
    private int _maxSide;

    [ObservableProperty]
    private string _podLabel;

    /// <summary>Inventory items for the currently displayed side.</summary>
    public IEnumerable<InventoryItem> FilteredInventory =>
        InventoryItems.Where(i => System.Convert.ToInt32(i.PodSide, CultureInfo.InvariantCulture) == CurrSide);

    public InventoryDetailsViewModel()
    {
        PodLabel = "Pod: -1";
        InventoryItems = new List<InventoryItem>();
        CurrSide = 0;
        Messenger.Register<InventoryFetchedEvent>(this, OnInventoryFetched);
    }

    public async void OnInventoryFetched(object recipient, InventoryFetchedEvent message)
    {
        // Null messages and empty lists are ignored, so the previous pod and side range stay on
        // screen.
        if (message == null || message.InventoryItems.Count == 0)
        {
            return;
        }

        InventoryItems = new List<InventoryItem>(message.InventoryItems);

        // PodSide is parsed with the invariant culture. For example, sides "0", "1" and "2" give
        // 2.
        _maxSide = InventoryItems?.Max(item => System.Convert.ToInt32(item.PodSide, CultureInfo.InvariantCulture)) ?? 0;

        // The label comes from the first item only.
        PodLabel = $"Pod: {InventoryItems?[0].Pod}";

        foreach (var item in InventoryItems!)
        {
            // Images load one at a time, and a null Image is passed as an empty string.
            item.InventoryBitmap = await InventoryImageStore.Instance.GetImageAsync(item.Image ?? string.Empty).ConfigureAwait(true);
        }

        // Needed because replacing InventoryItems doesn't notify FilteredInventory; raised only
        // after every bitmap has loaded, on the UI thread that ConfigureAwait(true) resumes on.
        OnPropertyChanged(nameof(FilteredInventory));
    }

    public void GoLeft()
    {
        // With _maxSide 2, going left from 0 reaches -1 and then wraps to 2.
        CurrSide--;
        if (CurrSide < 0)
        {
            CurrSide = _maxSide;
        }
    }

    public void GoRight()
    {
        // With _maxSide 2, going right from 2 reaches 3 and then wraps to 0.
        CurrSide++;
        if (CurrSide > _maxSide)
        {
            CurrSide = 0;
        }
    }
}
