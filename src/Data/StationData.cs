/*
 * One station and its group, read by their JSON keys.
 */
using System.Text.Json.Serialization;

namespace PRIVINEX.Data;

public class StationData
{
    [JsonPropertyName("stationId")] public int StationId { get; set; }
    [JsonPropertyName("stationGroupId")] public int StationGroupId { get; set; }
}
