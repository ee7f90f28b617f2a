/*
 * Immutable records that carry event data between components. The empty records carry no data, so
 * their type alone signals the event.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using PRIVINEX.Data;
using PRIVINEX.Data.ApiResponses;
using Avalonia.Input;
using System.Collections.ObjectModel;

namespace PRIVINEX.Entity
{
    /// <summary>
    /// Holds a reference to the selected tile itself, so the receiver sees that tile's live state.
    /// </summary>
    public record SelectionEvent(Tile SelectedTile)
    {
    }

    public record DeselectAllEvent()
    {
    }

    public record SearchEvent(int PodId)
    {
    }

    /// <summary>
    /// The lowercase parameter produces a public property named rotation.
    /// </summary>
    public record RotationEvent(int rotation)
    {
    }
    
    /// <summary>
    /// Carries the collection object that was passed in, not a copy of it.
    /// </summary>
    public record InventoryFetchedEvent(Collection<InventoryItem> InventoryItems)
    {
    }

    public record EditorModeToggleEvent(bool EditorModeToggle)
    {
    }

    public record ServerChangeEvent();

    public record ResetTransformEvent();

    public record BotStatusEvent(BotStatusApiResponse BotStatusJson);
    
    public record EditorLoadSuccessEvent();

    public record CursorUpdateEvent(Cursor Cursor);
}
