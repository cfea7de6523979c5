/*
 * Marks an enum field or property to be hidden as an option, with Condition naming the device
 * types it applies to; the parameterless form uses DeviceType.Any.
 */
using System;

namespace PRITEDEX.Freedom.Domain
{

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class ExcludeOptionAttribute : Attribute
    {
        public ExcludeOptionAttribute() : this(DeviceType.Any)
        { }

        public ExcludeOptionAttribute(DeviceType deviceType)
        {
            Condition = deviceType;
        }

        [Obsolete]
        public ExcludeOptionAttribute(bool b) { }

        [Obsolete]
        public bool Exclude { get { return true; } }

        public DeviceType Condition { get; set; }
    }
}
