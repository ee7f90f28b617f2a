using System.Text.Json.Serialization;

namespace PRIVINEX.Data;

/// <summary>One pod of the storage map.</summary>
public class StorageData
{
    [JsonPropertyName("podId")] public int PodId { get; set; }
    [JsonPropertyName("x")] public int X { get; set; }
    [JsonPropertyName("y")] public int Y { get; set; }
    [JsonPropertyName("locationString")] public string? LocationString { get; set; }
    /// <summary>Share of the light emitter's range, 0 to 1; 0 means none.</summary>
    [JsonPropertyName("lightEmitterRate")] public double LightEmitterRate { get; set; }
}
