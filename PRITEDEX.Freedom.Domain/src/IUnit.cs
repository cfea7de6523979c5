/*
 * Contract for a quantity held as one float that can be read in, or rebuilt from, any unit of its
 * unit enum, given either as the typed enum or as an int.
 */
using System;
using System.Xml.Serialization;

namespace PRITEDEX.Freedom.Domain
{
    public interface IUnit : IXmlSerializable, IFormattable
    {
        float ValueInSi { get; }

        IUnit GetValue(float value, int unitsEnumValue);

        float GetValue(int unitsEnumValue);

        EnumWrapper GetUnitOptions();
    }

    public interface IUnit<T> : IUnit
    {
        IUnit<T> GetValue(float value, T unitsEnumValue);

        float GetValue(T unitsEnumValue);
    }
}
