/*
 * Bit-flag distance units in size bands. The small, medium and large masks are unions of the
 * single-unit bits, and Altitude groups Feet, Metres and FlightLevel.
 */
using System;

namespace PRITEDEX.Freedom.Domain
{
    [Flags]
    [IgnoreFlags("Otherwise device unit settings treat this as a multiselect")]
    public enum DistanceUnit
    {
        Centimetres = 1,
        Inches = 2,
        [ExcludeOption]
        SmallUnits = Centimetres | Inches,
        Feet = 4,
        Metres = 8,
        [ExcludeOption]
        MediumUnits = Feet | Metres,
        /// <summary>
        /// FlightLevel is declared further down, which C# enums allow, so Altitude = 4 | 8 | 128 =
        /// 140.
        /// </summary>
        [ExcludeOption]
        Altitude = Feet | Metres | FlightLevel,
        Kilometres = 16,
        StatuteMiles = 32,
        NauticalMiles = 64,
        [ExcludeOption]
        FlightLevel = 128,
        [ExcludeOption]
        LargeUnits = Kilometres | StatuteMiles | NauticalMiles,
    }
}
