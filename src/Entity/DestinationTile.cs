/*
 * Defines a tile that marks a grid position tied to a bot id, starting out pending. Its bot id,
 * pending flag and grid data are observable properties that raise change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;

namespace PRIVINEX.Entity
{
    public partial class DestinationTile : Tile
    {
        [ObservableProperty] private int _botId;
        [ObservableProperty] private bool _isPending;
        [ObservableProperty] private GridData _data;


        /// <summary>
        /// Assigns through the generated properties, so each value raises a change notification.
        /// IsPending always starts true here.
        /// </summary>
        public DestinationTile(float topOffset, float leftOffset, GridData gd, int botId)
            : base(topOffset, leftOffset)
        {
            BotId = botId;
            IsPending = true;
            Data = gd;
        }

        public override int Layer => 3;
    }
}
