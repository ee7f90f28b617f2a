using System.Collections.Generic;

namespace PRIVINEX.Data;

/// <summary>Asset file names by grid type. ImageHelper loads them in this order.</summary>
public static class GridImageStore
{
    public static Dictionary<int, string> Types { get; } = new()
    {
        [0] = "GridEmpty.png",
        [1] = "GridFloor.png",
        [2] = "GridStorage.png",
        [3] = "GridCharger.png",
        [-1] = "GridBlocked.png",
        [-4] = "GridStation.png",
    };
}

/// <summary>Pod images: plain, search-triggered, and the one shown at the Edit level.</summary>
public static class PodImageStore
{
    public static Dictionary<int, string> Types { get; } = new()
    {
        [0] = "Pod.png",
        [1] = "PodTriggered.png",
        [2] = "PodEdit.png",
    };
}

/// <summary>Bot images by state.</summary>
public static class BotImageStore
{
    public static Dictionary<int, string> Types { get; } = new()
    {
        [0] = "WelletraRobotIdle.png",
        [1] = "WelletraRobotLifterUp.png",
        [2] = "WelletraRobotCharging.png",
        [3] = "WelletraRobotWarning.png",
        [4] = "WelletraRobotSelected.png",
    };
}
