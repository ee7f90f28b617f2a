/*
 * Small JSON records the map and sidebar read: column flag positions, error messages, bot path
 * cells, error heatmap cells, stored-pod moves and the WMS connection result.
 */
using System.Text.Json.Serialization;

namespace PRIVINEX.Data;

public class ColumnLocationData
{
    [JsonPropertyName("name")] public string? Name { get; set; }
    [JsonPropertyName("x")] public int X { get; set; }
    [JsonPropertyName("y")] public int Y { get; set; }
}

public class ErrorMsgData
{
    [JsonPropertyName("errMsgId")] public int ErrMsgID { get; set; }
    [JsonPropertyName("errorMsg")] public string? ErrorMsg { get; set; }
}

public class BotPathNode
{
    /// <summary>
    /// A path cell with no matching map cell is not drawn.
    /// </summary>
    [JsonPropertyName("x")] public int X { get; set; }
    [JsonPropertyName("y")] public int Y { get; set; }
}

/// <summary>Read case-insensitively, so it carries no property names.</summary>
public class BotErrorHeatmapNode
{
    public int X { get; set; }
    public int Y { get; set; }
    /// <summary>
    /// Compared with the batch's largest count for circle size and colour. For example, 5 against a
    /// maximum of 10 gives a share of 0.5 and a 16-pixel circle.
    /// </summary>
    public int ErrorCount { get; set; }
}

/// <summary>One stored-pod move.</summary>
public class StorageHistoryData
{
    [JsonPropertyName("time")] public string? Time { get; set; }
    [JsonPropertyName("botId")] public int BotId { get; set; }
    [JsonPropertyName("podId")] public int PodId { get; set; }
    [JsonPropertyName("location")] public string? Location { get; set; }
}

/// <summary>Nothing reads a member yet; FetchChargingStationData has no caller.</summary>
public class ChargingStationData
{
}

public record WmsConnectionStatus(bool HttpAttempted, bool ServerConnected, bool WmsReachable);
