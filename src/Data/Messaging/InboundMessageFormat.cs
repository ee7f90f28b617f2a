using System.Text.Json;
using System.Text.Json.Serialization;

namespace PRIVINEX.Data.Messaging;

/// <summary>A WMS answer; Data stays raw JSON for the caller to read into its own type.</summary>
public class InboundMessageFormat
{
    [JsonPropertyName("messageType")] public string? MessageType { get; set; }
    [JsonPropertyName("messageId")] public string? MessageId { get; set; }
    [JsonPropertyName("data")] public JsonElement? Data { get; set; }
}
