using System;

namespace PRITEDEX.Freedom.Domain
{
    /// <summary>
    /// Stores one canonical speed in metres per second, scaled on construction.
    /// </summary>
    public struct Speed
    {
        private float _metresPerSecond;

        public Speed(float value, SpeedUnit speedUnit)
        {
            _metresPerSecond = value / GetConversionScale(speedUnit);
        }

        public float MetresPerSecond
        {
            get { return _metresPerSecond; }
        }

        /// <summary>
        /// Returns how many of the given unit make one metre per second.
        /// </summary>
        private static float GetConversionScale(SpeedUnit speedUnit)
        {
            switch (speedUnit)
            {
                case SpeedUnit.Mps:
                case SpeedUnit.MetersPerSecond:
                    return 1;
                case SpeedUnit.Kph:
                    return 3.6f;
                case SpeedUnit.Mph:
                    return 2.23693629f;
                case SpeedUnit.Knots:
                    return 1.94384449f;
                case SpeedUnit.FeetPerMinute:
                    return 196.850394f;
                case SpeedUnit.MetersPerMinute:
                    return 60;
                default:
                    throw new InvalidOperationException("Unknown Speed: " + speedUnit);
            }
        }
    }
}
