/*
 * Wraps one enum member as an IKeyValuePair whose key is "EnumType.Member" and whose value is the
 * member's int. The two factories build it either from a reflected field, reading an
 * ExcludeOptionAttribute into ExcludeForUsers, or from a value, where the flag is always false.
 * Both factories return null for anything that is not a defined member. Equality and hashing use
 * only the int value.
 */
using System;
using System.Globalization;
using System.Reflection;
using Garvelin.Common;

namespace PRITEDEX.Freedom.Domain
{
    public class EnumFieldWrapper : IKeyValuePair
    {
        private readonly string _name;
        private readonly int _value;

        private readonly bool _excludeForUsers;

        public override string ToString()
        {
            return $"Name: {_name}, Value: {_value}";
        }

        public EnumFieldWrapper(string name, int value, bool excludeForUsers)
        {
            _excludeForUsers = excludeForUsers;
            _value = value;
            _name = name;
        }

        [NotNull]
        public string Name
        {
            get { return _name; }
        }

        public string Key
        {
            get { return Name; }
        }

        object IKeyValuePair.Value
        {
            get { return Value; }
        }

        public int Value
        {
            get { return _value; }
        }

        public bool ExcludeForUsers
        {
            get { return _excludeForUsers; }
        }

        [CanBeNull]
        internal static EnumFieldWrapper GenerateFieldWrapper
            ([NotNull] Type enumType, [NotNull] FieldInfo fieldInfo)
        {
            // Special-name fields and names not defined on the enum give null instead of a
            // wrapper.
            if (fieldInfo.IsSpecialName || !Enum.IsDefined(enumType, fieldInfo.Name))
                return null;

            // The exclusion flag depends on the first ExcludeOptionAttribute lookup on the field,
            // inherited ones included.
            return new EnumFieldWrapper(string.Format("{0}.{1}", enumType.Name, fieldInfo.Name),
                (int)Enum.Parse(enumType, fieldInfo.Name, false),
                fieldInfo.GetCustomAttributes(typeof(ExcludeOptionAttribute), true).First() != null);
        }

        [CanBeNull]
        internal static EnumFieldWrapper GenerateFieldWrapper
            ([NotNull] Type enumType, [NotNull] object value)
        {
            if (!Enum.IsDefined(enumType, value)) return null;

            var tValue = Convert.ChangeType(value, enumType, CultureInfo.CurrentCulture);
            // The name embeds value's own string form, and this factory always leaves
            // ExcludeForUsers false.
            return new EnumFieldWrapper(string.Format("{0}.{1}", enumType.Name,
                value),
                (int)tValue,
                false);
        }

        public override int GetHashCode()
        {
            // The hash is the raw value, which fits Equals: equal wrappers share a value.
            return _value;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            EnumFieldWrapper otherWrapper = obj as EnumFieldWrapper;
            // Wrappers from different enum types are equal when their int values match.
            if (otherWrapper != null && otherWrapper._value == _value)
                return true;
            try
            {
                // A boxed int with the same value also counts as equal.
                if (obj is int)
                    return (int)obj == _value;
                // Any other type fails this cast, and the catch below turns that into false.
                return ((EnumFieldWrapper)obj).Value == _value;
            }
            catch
            {
                return false;
            }
        }
    }
}
