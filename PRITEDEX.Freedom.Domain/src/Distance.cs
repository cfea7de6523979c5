using System;

namespace PRITEDEX.Freedom.Domain
{
    /// <summary>
    /// Stores one canonical length in metres; every other unit is derived on read and scaled on
    /// construction.
    /// </summary>
    public struct Distance
    {
        private float _metres;

        public Distance(float value, DistanceUnit distanceUnit)
        {
            _metres = value / GetConversionScale(distanceUnit);
        }

        public float Metres
        {
            get { return _metres; }
        }

        public float GetValue(DistanceUnit distanceUnit)
        {
            return _metres * GetConversionScale(distanceUnit);
        }

        /// <summary>
        /// Returns how many of the given unit make one metre; a group mask or an unknown value
        /// throws InvalidOperationException.
        /// </summary>
        private static float GetConversionScale(DistanceUnit distanceUnit)
        {
            switch (distanceUnit)
            {
                case DistanceUnit.Centimetres:
                    return 100;
                case DistanceUnit.Inches:
                    return 39.3700787f;
                case DistanceUnit.Feet:
                    return 3.2808399f;
                case DistanceUnit.Metres:
                    return 1;
                case DistanceUnit.Kilometres:
                    return 1 / 1000f;
                case DistanceUnit.StatuteMiles:
                    return 1 / 1609.344f;
                case DistanceUnit.NauticalMiles:
                    return 1 / 1852f;
                // A flight level is hundreds of feet.
                case DistanceUnit.FlightLevel:
                    return 3.2808399f / 100;
                default:
                    throw new InvalidOperationException("Unknown Distance: " + distanceUnit);
            }
        }
    }
}
