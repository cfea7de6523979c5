/*
 * Attribute for enums that takes one message string, at most once per enum.
 */
using System;

namespace PRITEDEX.Freedom.Domain
{
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public class IgnoreFlagsAttribute : Attribute
    {
        public IgnoreFlagsAttribute(string message) { }
    }
}
