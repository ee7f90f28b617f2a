/*
 * Holds string constants that name message types, so code can compare against one shared spelling
 * instead of repeating literals.
 */
namespace PRIVINEX.Data;


public static class MessageTypes
{
    /// <summary>
    /// Each value is its constant's name in upper snake case, such as MapDataUpdate giving
    /// MAP_DATA_UPDATE.
    /// </summary>
    public const string AgentServerType = "AGENT_SERVER_TYPE";
    public const string Login = "LOGIN";
    public const string MapData = "MAP_DATA";
    public const string MapStation = "MAP_STATION";
    public const string BotServiceErrorCode = "BOT_SERVICE_ERROR_CODE";
    public const string MapDataUpdate = "MAP_DATA_UPDATE";

    public const string BotStatus = "BOT_STATUS";
    public const string NotifyToStation = "NOTIFY_TO_STATION";
    public const string WmsPickingStatusToday = "WMS_PICKING_STATUS_TODAY";
    public const string BindNodes = "BIND_NODES";
}
