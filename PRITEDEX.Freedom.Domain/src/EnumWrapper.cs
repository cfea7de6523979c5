/*
 * Builds a list of field wrappers for an enum type, one for each public field that
 * EnumFieldWrapper.GenerateFieldWrapper turns into a wrapper, optionally dropping those marked
 * ExcludeForUsers. The copy constructor rebuilds from the source's enum type and filter flag
 * rather than copying its items. Copying a FromCollection result therefore gives every accepted
 * field of T, not the chosen subset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Garvelin.Common;

namespace PRITEDEX.Freedom.Domain
{
    public class EnumWrapper : List<EnumFieldWrapper>
    {
        Type _wrappedEnumType;
        bool _excludeNonUserOptions;

        EnumWrapper() { }
        public EnumWrapper([NotNull] Type wrappedEnumType, bool excludeNonUserOptions)
        {
            this._excludeNonUserOptions = excludeNonUserOptions;

            this._wrappedEnumType = wrappedEnumType;
            // Both fields are assigned before this check, but a non-enum type still ends
            // construction with an ArgumentException.
            if (!wrappedEnumType.GetTypeInfo().IsEnum)
                throw new ArgumentException("'wrappedEnumType' is not an Enum");

            foreach (FieldInfo fi in wrappedEnumType.GetFields())
            {
                EnumFieldWrapper fieldWrapper = EnumFieldWrapper.GenerateFieldWrapper(wrappedEnumType, fi);
                if (fieldWrapper == null)
                    continue;

                if (excludeNonUserOptions && fieldWrapper.ExcludeForUsers)
                    continue;

                Add(fieldWrapper);
            }
        }

        public EnumWrapper(EnumWrapper enumWrapper)
            : this(enumWrapper._wrappedEnumType, enumWrapper._excludeNonUserOptions)
        { }

        public IEnumerable<IKeyValuePair> AsKeyPairList
        {
            get
            {
                var items = new List<IKeyValuePair>();
                // A new list is built on each get, so adding to or removing from it leaves the
                // wrapper unchanged.
                items.AddRange(this);
                return items;
            }
        }

        public Type EnumType
        {
            get { return _wrappedEnumType; }
        }

        /// <summary>
        /// Duplicates are dropped by Contains, which uses the wrapper's equality; the result's enum
        /// type is T.
        /// </summary>
        [NotNull]
        public static EnumWrapper FromCollection<T>([NotNull] IEnumerable<T> items)
        {
            var type = typeof(T);
            // The private constructor leaves the user-option filter off and skips the IsEnum
            // check, so T is recorded as the enum type as given.
            EnumWrapper wrapper = new EnumWrapper { _wrappedEnumType = type };
            foreach (var item in items)
            {
                var itemWrapper = EnumFieldWrapper.GenerateFieldWrapper(type, item);
                if (itemWrapper != null)
                    if (!wrapper.Contains(itemWrapper))
                        wrapper.Add(itemWrapper);
            }
            return wrapper;
        }
    }
}
