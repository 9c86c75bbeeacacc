/*
 * Names four corner directions, each pairing left or right with top or bottom.
 */
namespace Calmeno.Player
{
    public enum ArcDirection
    {
        LeftTop,
        RightTop,
        RightBottom,
        LeftBottom
    }
}
