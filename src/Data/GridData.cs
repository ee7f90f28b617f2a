using System.Text.Json.Serialization;

namespace PRIVINEX.Data;

/// <summary>One map cell. Type -4 is a station cell, whose StationId names its station.</summary>
public class GridData
{
    [JsonPropertyName("x")] public int X { get; set; }
    [JsonPropertyName("y")] public int Y { get; set; }
    [JsonPropertyName("gridType")] public int GridType { get; set; }
    [JsonPropertyName("rotation")] public int Rotation { get; set; }
    [JsonPropertyName("stationId")] public int StationId { get; set; }
}
