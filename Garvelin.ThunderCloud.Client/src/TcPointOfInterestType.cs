/*
 * Point-of-interest icon kinds with explicit, non-contiguous values: 0 to 10, then most later
 * kinds from 10001, Text at 20000 and Numbered at int.MaxValue, so a new member needs its own
 * unused value.
 */
namespace Garvelin.ThunderCloud.Client
{
    public enum TcPointOfInterestType
    {
        Airfield = 0,
        TurnPoint = 1,
        Obstacle = 2,
        Campsite = 3,
        Food = 4,
        GolfCourse = 5,
        Building = 6,
        GreenMarker = 7,
        RedMarker = 8,
        Home = 9,
        Helipad = 10,
        Dop = 10001,
        Els = 10002,
        Erv = 10003,
        Fmb = 10004,
        Fob = 10005,
        Fop = 10006,
        Hls = 10007,
        Lup = 10008,
        Rv = 10009,
        Tgt = 10010,
        Triangle1 = 10011,
        Triangle2 = 10012,
        Triangle3 = 10013,
        Medic = 10014,
        HomeAddress = 10015,
        AssociateIcon = 1016,
        Text = 20000,
        Numbered = int.MaxValue
    }
}
