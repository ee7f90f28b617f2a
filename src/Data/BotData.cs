/*
 * One bot's polled status, read by its JSON keys. MapModel matches tiles to it by RobotId. The
 * converters pick images and colours from ErrorCode, IsCharging, TaskId and IsLifterUp, where any
 * value above zero counts as set.
 */
using System.Text.Json.Serialization;

namespace PRIVINEX.Data;

public class BotData
{
    [JsonPropertyName("robotId")] public int RobotId { get; set; }
    [JsonPropertyName("x")] public int X { get; set; }
    [JsonPropertyName("y")] public int Y { get; set; }
    /// <summary>Heading in degrees.</summary>
    [JsonPropertyName("direction")] public int Direction { get; set; }
    /// <summary>Battery level in percent.</summary>
    [JsonPropertyName("battery")] public int Battery { get; set; }
    [JsonPropertyName("errorCode")] public int ErrorCode { get; set; }
    [JsonPropertyName("isCharging")] public bool IsCharging { get; set; }
    [JsonPropertyName("taskId")] public int TaskId { get; set; }
    /// <summary>
    /// An int, not a bool: any value above zero reads as lifter up.
    /// </summary>
    [JsonPropertyName("isLifterUp")] public int IsLifterUp { get; set; }
    [JsonPropertyName("podId")] public int PodId { get; set; }
    /// <summary>Destination cell; a negative value means no destination.</summary>
    [JsonPropertyName("destX")] public int DestX { get; set; } = -1;
    /// <summary>
    /// Defaults to -1, like DestX, when the key is absent.
    /// </summary>
    [JsonPropertyName("destY")] public int DestY { get; set; } = -1;
}
