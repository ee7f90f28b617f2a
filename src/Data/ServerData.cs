namespace PRIVINEX.Data;

/// <summary>
/// One server entry of DalviRix.dll.config. The transform and rotation are settable because the map
/// view changes them and ConfigLoadingService saves them back.
/// </summary>
public class ServerData
{
    public string Name { get; set; } = "";
    public string Domain { get; set; } = "localhost";
    public int BotPort { get; set; }
    public int WmsPort { get; set; }
    public int WebSocketPort { get; set; }
    public double TranslateX { get; set; }
    public double TranslateY { get; set; }
    public double Scale { get; set; } = 1.0;
    public int Rotation { get; set; } = 1;

    public override string ToString() => Name;
}
