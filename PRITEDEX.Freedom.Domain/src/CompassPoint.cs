/*
 * The eight compass points, each valued at its bearing in degrees clockwise from North.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum CompassPoint
    {
        North = 000,
        NorthEast = 045,
        East = 090,
        SouthEast = 135,
        South = 180,
        SouthWest = 225,
        West = 270,
        NorthWest = 315,
    }
}
