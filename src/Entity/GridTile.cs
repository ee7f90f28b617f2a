/*
 * Defines the base map tile holding grid data, a type code, a rotation and an optional station
 * group id, all as observable properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PRIVINEX.Data;

namespace PRIVINEX.Entity
{
    public partial class GridTile : Tile
    {
        [ObservableProperty] private GridData _data;
        [ObservableProperty] private int _gridType;
        [ObservableProperty] private int _gridRotation;
        [ObservableProperty] private string _stationGroupId;
        /// <summary>
        /// True only when GridType is exactly -4 and a station group id is set. It is computed on
        /// each read and raises no change notification of its own.
        /// </summary>
        public bool showText => GridType == -4 && StationGroupId != null;

        /// <summary>
        /// StationGroupId is not set here, so showText starts false until it is assigned.
        /// </summary>
        public GridTile(float topOffset, float leftOffset, int gridType, int gridRotation, GridData gd)
            : base(topOffset, leftOffset)
        {
            GridType = gridType;
            GridRotation = gridRotation;
            Data = gd;
        }

        public override int Layer => 0;
        
    }
}
