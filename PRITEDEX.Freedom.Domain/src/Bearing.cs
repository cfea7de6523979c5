using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PRITEDEX.Freedom.Domain
{
    /// <summary>
    /// Struct for supporting Type safe manipulaton of bearings in Radians, Degrees, Gradians, Compass Points (0-360 Degrees),
    /// with the ability to convert to/from all units.
    /// </summary>
    public struct Bearing : IUnit<BearingUnit>, IUnit, IXmlSerializable, IFormattable  
    {
        public static readonly Bearing Zero = new Bearing(0f, BearingUnit.Degrees);
        public static readonly Bearing North = new Bearing(0f, BearingUnit.Degrees);
        public static readonly Bearing NorthEast = new Bearing(45f, BearingUnit.Degrees);
        public static readonly Bearing East = new Bearing(90f, BearingUnit.Degrees);
        public static readonly Bearing SouthEast = new Bearing(135f, BearingUnit.Degrees);
        public static readonly Bearing South = new Bearing(180f, BearingUnit.Degrees);
        public static readonly Bearing SouthWest = new Bearing(225f, BearingUnit.Degrees);
        public static readonly Bearing West = new Bearing(270f, BearingUnit.Degrees);
        public static readonly Bearing NorthWest = new Bearing(315f, BearingUnit.Degrees);
        public static readonly Bearing Degrees90 = new Bearing(90f, BearingUnit.Degrees);
        public static readonly Bearing Degrees180 = new Bearing(180f, BearingUnit.Degrees);
        public static readonly Bearing Degrees270 = new Bearing(270f, BearingUnit.Degrees);

        private float _degrees;         // Value internally stored as Degrees
        
        /// <summary>
		/// Determines the smallest of 2 clockwise bearings between.
		/// </summary>
		/// <param name="a">A.</param>
		/// <param name="b">The b.</param>
		public static Bearing Between(Bearing a, Bearing b)
		{
            // Degrees is normalised, so d starts in 0–360 and the result lies in [-180, 180). For
            // a=350, b=10, d=20; for a=10, b=350, d=340 becomes -20.
            float d = (b - a).Degrees;
			if (d >= 180)
				d -= 360;
			else if (d <= -180)
				d += 360;

			
			return new Bearing(d, BearingUnit.Degrees);
		}

        /// <summary>
		/// Create a bearing defined in Degrees.
		/// </summary>
		/// <param name="degrees"></param>
		/// <returns></returns>
		public static Bearing FromDegrees(float degrees)
		{
			return new Bearing(degrees, BearingUnit.Degrees);
		}

		/// <summary>
		/// Create a bearing defined in Radians.
		/// </summary>
		/// <param name="radians"></param>
		/// <returns></returns>
		public static Bearing FromRadians(float radians)
		{
			return new Bearing(radians, BearingUnit.Radians);
		}

		public Bearing(float value, BearingUnit units)
		{
            _degrees = ToDegrees(value, units);
        }

		[Obsolete("Double Precision is superfluous to requirement")]
		public Bearing(double value, BearingUnit units): this((float)value, units)
		{
		}

        /// <summary>
        /// Stores raw degrees with no conversion or wrapping. The + and - operators use it, so 350
        /// + 20 holds 370 until Degrees or Normalise wraps it to 10.
        /// </summary>
        private Bearing(float degrees)
		{
			_degrees = degrees;
		}
        
        /// <summary>
        /// The value of this bearing in Radians.
        /// </summary>
        public float Radians
        {
            get
            {
                return GetValue(BearingUnit.Radians);
            }
        }

        /// <summary>
        /// The value of this bearing in Degrees.
        /// </summary>
        public float Degrees
        {
            get
            {
                return Normalise()._degrees;
            }
        }
        
        /// <summary>
        /// Gets the opposite travelling reciprocal of this Bearing.
        /// </summary>
        public Bearing Reciprocal
        {
            get
            {
                // A bearing of 90 gives a raw -90, which Degrees reads as 270.
                return this - new Bearing(180f, BearingUnit.Degrees);
            }
        }

        private static float ToDegrees(float value, BearingUnit units)
        {
            return value / GetConversionScale(units);
        }

        /// <summary>
        /// Raw stored degrees, not wrapped to 0–360.
        /// </summary>
        public float ValueInSi
        {
            get { return _degrees; }
        }
        #region Operators

        /// <summary>
        /// Equality Operator when comparing 2 bearings.
        /// Both objects are converted to Degrees and their values used to compare.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(Bearing a, Bearing b)
        {
            // Compares normalised degrees, so 10 == 370 is true, while Equals and AreEqual compare
            // raw values and treat them as different.
            return a.GetValue(BearingUnit.Degrees, true) == b.GetValue(BearingUnit.Degrees, true);
        }
        
        /// <summary>
        /// Inequality Operator.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(Bearing a, Bearing b)
        {
            return !(a == b);
        }
        
        public static Bearing operator +(Bearing a, Bearing b)
        {
            return new Bearing(a._degrees + b._degrees);
        }

        public static Bearing operator -(Bearing a, Bearing b)
        {
            return new Bearing(a._degrees - b._degrees);
        }

        #endregion Operators
                
        #region IUnit
		/// <summary>
		/// Get the <see cref="Bearing"/> of a suppled value at a <see cref="BearingUnit"/> scale
		/// </summary>
		/// <param name="value"></param>
		/// <param name="unitsEnumValue">The value of the BearingUnit Enum</param>
		/// <returns>an IUnit</returns>
		IUnit IUnit.GetValue(float value, int unitsEnumValue)
        {
			return GetValue(value, (BearingUnit)unitsEnumValue);
        }

		/// <summary>
		/// Get the value at this unit scale.
		/// </summary>
		/// <param name="unitsEnumValue">The value of the BearingUnit Enum</param>
		/// <returns>a float</returns>
		float IUnit.GetValue(int unitsEnumValue)
        {
			return GetValue((BearingUnit)unitsEnumValue);
        }
        #endregion IUnit

        #region IUnit<BearingUnit>

		/// <summary>
		/// Get the <see cref="Bearing"/> of a suppled value at a <see cref="BearingUnit"/> scale
		/// </summary>
		/// <param name="value"></param>
		/// <param name="units"></param>
		/// <returns></returns>
		public IUnit<BearingUnit> GetValue(float value, BearingUnit units)
        {
			return new Bearing(value, units);
        }

		/// <summary>
		/// Get the value at this unit scale.
		/// </summary>
		/// <param name="units"></param>
		/// <returns></returns>
		public float GetValue(BearingUnit units)
        {
			return GetValue(units, false);
        }

		/// <summary>
		/// Wraps the enum type in an <see cref="EnumWrapper"/>.
		/// </summary>
		/// <returns></returns>
		public EnumWrapper GetUnitOptions()
		{
			return new EnumWrapper(typeof(BearingUnit), true);
		}
		#endregion IUnit<BearingUnit>

		/// <summary>
		/// Gets the value of this bearing in the specified <see cref="BearingUnit"/> UofM.
		/// </summary>
		/// <param name="units">The <see cref="BearingUnit"/> to convert the bearing value to.</param>
		/// <param name="normalise">Normalise the bearing between 0-360 prior to convertion</param>
		/// <returns>The bearing as a float</returns>
		public float GetValue(BearingUnit units, bool normalise)
        {
			// Without normalise the raw degrees are scaled, so -90 converts to about -1.5708
			// radians rather than 4.7124.
			return (normalise ? Normalise()._degrees : _degrees) * GetConversionScale(units);
        }

		/// <summary>
		/// Multiplying degrees by this scale gives the unit and ToDegrees divides by it, e.g. 180 ×
		/// π/180 ≈ 3.14159 radians.
		/// </summary>
		private static float GetConversionScale(BearingUnit units)
		{
			switch (units)
			{
				case BearingUnit.Degrees:
					return 1f;
				case BearingUnit.Radians:
					return (float)(Math.PI / 180f);
				default:
					throw new ArgumentOutOfRangeException("units");
			}
		}

        /// <summary>
        /// Compare Bearings/Degrees for Equality
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool AreEqual(Bearing a, Bearing b)
        {
            return a._degrees == b._degrees;
        }

        /// <summary>
        /// Normalise Bearing to value between 0-360 Degrees.
        /// </summary>
        public Bearing Normalise()
        {
            float degrees = _degrees;
            // Steps 360 at a time, e.g. -30 becomes 330 and 720 becomes 0.
            while (degrees < 0)
                degrees += 360;
            while (degrees >= 360)
                degrees -= 360;

            return new Bearing(degrees);
        }

        public override String ToString()
        {
            return ToString(null, null);
        }
        
        public String ToString(String format, IFormatProvider provider)
        {
            // Format must be the integer text of a BearingUnit value, for example "0" if Degrees
            // is 0; any other text makes Int32.Parse throw FormatException.
            if (String.IsNullOrEmpty(format))
                format = ((int)BearingUnit.Degrees).ToString("D");

            format = format.Trim().ToLower();
            if (provider == null)
                provider = System.Globalization.NumberFormatInfo.CurrentInfo;

            BearingUnit b = (BearingUnit)Int32.Parse(format);
            // This flag is passed as the normalise argument, so Degrees output is wrapped before
            // padding to three digits (-10 gives "350", 5 gives "005"). Other units print raw with
            // two decimals.
            bool normalise;
            switch (b)
            {
                case BearingUnit.Degrees:
                    normalise = true;
                    format = "000";
                    break;
                default:
                    normalise = false;
                    format = "N2";
                    break;
            }

            return GetValue(b, normalise).ToString(format, provider);
        }

        /// <summary>
        /// Returns a 45 degree discretised <see cref="CompassPoint"/> value.
        /// Use the View Model for exact compass point.
        /// </summary>
        /// <returns></returns>
        public CompassPoint GetCompassPoint()
        {
            // Rounds to the nearest multiple of 45 and wraps it, e.g. 350 gives 360 and then 0.
            // Math.Round rounds halves to even, so 22.5 gives 0 and 67.5 gives 90. The degree
            // count becomes the enum's underlying value.
            return (CompassPoint)(int)(new Bearing((float)Math.Round(_degrees / 45f, 0) * 45f).Normalise()._degrees);
        }

        /// <summary>
        /// Gets the shortest between this Bearing and another.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public Bearing SmallestBetween(Bearing b)
        {
            // Normalised values are used, e.g. 10 and 350 differ by 340, which folds to 20.
            float deg = b.Degrees - Degrees;
            if (deg < 0)
                deg *= -1;
            if (deg > 180)
                deg = 360 - deg;

            return new Bearing(deg, BearingUnit.Degrees);
        }

        /// <summary>
        /// Returns the difference between bearings.
        /// e.g. the different between 180 and 359 is 179.
        /// </summary>
        /// <param name="toBearing"></param>
        /// <returns></returns>
        public Bearing RelativeBearing(Bearing toBearing)
        {
            return toBearing - this;
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Reads the element text as a float of raw degrees, the same form WriteXml emits.
            _degrees = reader.ReadElementContentAsFloat();
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteValue(_degrees);
        }

        public override bool Equals(object obj)
        {
            if (obj is Bearing)
                return AreEqual((Bearing)obj, this);

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes raw degrees to match Equals, so 10 and 370 hash differently.
            return (int)(_degrees * 5965232L);
        }
    }
}
