/*
 * Speed units; of these, only Kph, Mph and Knots lack the ExcludeOption mark.
 */
namespace PRITEDEX.Freedom.Domain
{
    public enum SpeedUnit
    {
        [ExcludeOption]
        Mps,
        Kph,
        Mph,
        Knots,
        [ExcludeOption]
        FeetPerMinute,
        [ExcludeOption]
        MetersPerMinute,
        [ExcludeOption]
        MetersPerSecond,
    }
}
