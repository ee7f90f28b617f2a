/*
 * A tile carrying an observable robot id, placed by the base tile offsets and drawn at layer 2.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace PRIVINEX.Entity;

public partial class BotIdFlag : Tile
{
    [ObservableProperty] private int _robotId;

    public BotIdFlag(float topOffset, float leftOffset, int robotId) : base(topOffset, leftOffset)
    {
        RobotId = robotId;
    }

    public override int Layer => 2;
}
