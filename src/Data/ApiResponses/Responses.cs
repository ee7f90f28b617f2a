/*
 * Envelopes that hold each response's list under Data. BotStatusApiResponse names its JSON key;
 * the other two match by property name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace PRIVINEX.Data.ApiResponses;

public class BotStatusApiResponse
{
    [JsonPropertyName("data")] public List<BotData> Data { get; set; } = [];
}

public class BotErrorHeatmapResponse
{
    public Collection<BotErrorHeatmapNode>? Data { get; set; }
}

public class GetAllInventoryShortResponse
{
    public Collection<InventoryItemShort>? Data { get; set; }
}
