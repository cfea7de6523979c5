/*
 * Holds a volume as a single float in litres and converts it to and from other units through one
 * table of per-litre factors. The constructor divides its input by the unit's factor to get
 * litres, and GetValue multiplies the litres by the requested unit's factor, so both directions
 * share GetConversionScale. The operators compare and combine the stored litres directly and build
 * their results in litres. XML serialization writes and reads that same litre figure.
 */
using System;
using System.Xml.Serialization;

namespace PRITEDEX.Freedom.Domain
{
    public struct Volume : IUnit<VolumeUnit>, IUnit, IXmlSerializable, IFormattable
    {
        /// <summary>
        /// This is the only state. The default struct, which Volume.Zero returns, holds 0 litres.
        /// </summary>
        private float _litres;

        #region Static Methods

        public static Volume FromLitres(float litres)
        {
            return new Volume(litres, VolumeUnit.Litres);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Example: for 10 USGallons the scale is 1/3.78541, so _litres = 10 / 0.264172 ≈ 37.854.
        /// An unknown unit throws InvalidOperationException from GetConversionScale.
        /// </summary>
        public Volume(float value, VolumeUnit volumeUnit)
        {
            _litres = value / GetConversionScale(volumeUnit);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The SI value is in cubic metres: 2500 litres gives 2.5.
        /// </summary>
        public float ValueInSi
        {
            get { return MetersCubed; }
        }

        public float MetersCubed
        {
            get { return GetValue(VolumeUnit.MetersCubed);  }
        }
        
        public static Volume Zero
        {
            get { return new Volume(); }
        }

        public float Litres
        {
            get { return _litres; }
        }

        #endregion
        
        #region IUnit interface

        /// <summary>
        /// Casts the int to VolumeUnit without checking its range. An undefined value such as 0
        /// reaches the default branch of GetConversionScale and throws.
        /// </summary>
        public IUnit GetValue(float value, int unitsEnumValue)
        {
            return GetValue(value, (VolumeUnit)unitsEnumValue);
        }

        public float GetValue(int unitsEnumValue)
        {
            return GetValue((VolumeUnit)unitsEnumValue);
        }

        public EnumWrapper GetUnitOptions()
        {
            return new EnumWrapper(typeof(VolumeUnit), true);
        }

        /// <summary>
        /// Builds a new Volume from the arguments alone; this instance's value plays no part.
        /// </summary>
        public IUnit<VolumeUnit> GetValue(float value, VolumeUnit unitsEnumValue)
        {
            return new Volume(value, unitsEnumValue);
        }

        public float GetValue(VolumeUnit volumeUnit)
        {
            return _litres * GetConversionScale(volumeUnit);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns how many of the given unit make one litre. Kilograms and Pounds use fixed
        /// factors of 0.81 and 1.76 per litre, so 100 litres reads as 81 kg or 176 lb.
        /// </summary>
        private static float GetConversionScale(VolumeUnit volumeUnit)
        {
            switch (volumeUnit)
            {
                case VolumeUnit.Litres:
                    return 1;
                case VolumeUnit.USGallons:
                    return 1 / 3.78541f;
                case VolumeUnit.ImperialGallons:
                    return 1 / 4.54609f;
                case VolumeUnit.Kilograms:
                    return 0.81f;
                case VolumeUnit.MetersCubed:
                    return 1/1000f;
                case VolumeUnit.Pounds:
                    return 1.76f;
                default:
                    throw new InvalidOperationException("Unknown Volume: " + volumeUnit);
            }
        }

        #endregion

        #region Operator overloads

        /// <summary>
        /// Comparisons test the stored litre floats exactly, so two volumes are equal only when
        /// those floats match.
        /// </summary>
        public static bool operator ==(Volume a, Volume b)
        {
            return (a._litres == b._litres);
        }

        public static bool operator !=(Volume a, Volume b)
        {
            return (a._litres != b._litres);
        }

        public static bool operator >(Volume a, Volume b)
        {
            return (a._litres > b._litres);
        }

        public static bool operator <(Volume a, Volume b)
        {
            return (a._litres < b._litres);
        }

        public static bool operator <=(Volume a, Volume b)
        {
            return (a._litres <= b._litres);
        }

        public static bool operator >=(Volume a, Volume b)
        {
            return (a._litres >= b._litres);
        }

        /// <summary>
        /// Arithmetic works on litres and passes the result back through the constructor with scale
        /// 1, so no conversion takes place. Float division by zero yields infinity or NaN rather
        /// than throwing.
        /// </summary>
        public static Volume operator *(Volume a, float b)
        {
            return new Volume(a._litres * b, VolumeUnit.Litres);
        }

        public static Volume operator *(float a, Volume b)
        {
            return new Volume(a * b._litres, VolumeUnit.Litres);
        }

        public static Volume operator /(Volume a, float b)
        {
            return new Volume(a._litres / b, VolumeUnit.Litres);
        }

        public static Volume operator /(float a, Volume b)
        {
            return new Volume(a / b._litres, VolumeUnit.Litres);
        }

        public static Volume operator +(Volume a, Volume b)
        {
            return new Volume(a._litres + b._litres, VolumeUnit.Litres);
        }

        public static Volume operator -(Volume a, Volume b)
        {
            return new Volume(a._litres - b._litres, VolumeUnit.Litres);
        }

        public override bool Equals(object obj)
        {
            if (obj is Volume) return (Volume)obj == this;
            return false;
        }

        /// <summary>
        /// Truncates the litres toward zero, so 2.9 gives 2. Equal volumes hold the same float and
        /// therefore hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_litres;
        }

        #endregion

        #region IXmlSerializable Members

        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the element's text as a float in litres, the same figure WriteXml writes.
        /// </summary>
        void IXmlSerializable.ReadXml(System.Xml.XmlReader reader)
        {
            _litres = reader.ReadElementContentAsFloat();
        }

        void IXmlSerializable.WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteValue(_litres);
        }

        #endregion

        #region IFormattable Members

        public string ToString(string format, IFormatProvider formatProvider)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
