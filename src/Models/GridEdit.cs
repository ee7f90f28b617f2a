/*
 * Records one cell edit at X,Y: the old type and rotation are fixed when created, while the new
 * values can be set later.
 */
namespace PRIVINEX.Models
{
    public sealed class GridEdit
    {
        public int X { get; init; }
        public int Y { get; init; }
        public int? OldGridType { get; init; }
        public int? NewGridType { get; set; }
        public int? OldRotation { get; init; }
        public int? NewRotation { get; set; }
    }
}
