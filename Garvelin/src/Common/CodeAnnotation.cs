/*
 * Marker attributes that describe code to analysis tools: nullability, format-string and assertion
 * methods, parameter names, program termination, equality limits, required base types and
 * localization. Each class only stores the arguments given to its constructor and exposes them as
 * properties; none of them acts on the code it is applied to.
 */
using System;
using System.Collections.Generic;

namespace Garvelin.Common
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1813:AvoidUnsealedAttributes",
        Justification = "This is the specification of the compiler")]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The value passed here can still be changed later, because Required has a public setter.
        /// </summary>
        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; set; }

        /// <summary>
        /// Two instances are equal when the other object is also a LocalizationRequiredAttribute
        /// with the same Required value, so an instance built with true never equals one built with
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var attribute = obj as LocalizationRequiredAttribute;
            return attribute != null && attribute.Required == Required;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // Holds the name of the parameter that carries the format string, exactly as written
            // at the attribute use site.
            myFormatParameterName = formatParameterName;
        }

        public string FormatParameterName => myFormatParameterName;

        private readonly string myFormatParameterName;
    }

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class AssertionMethodAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class AssertionConditionAttribute : Attribute
    {
        /// <summary>
        /// The condition type is fixed at construction and then exposed read-only through
        /// ConditionType.
        /// </summary>
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
            myConditionType = conditionType;
        }

        public AssertionConditionType ConditionType => myConditionType;

        private readonly AssertionConditionType myConditionType;
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class TerminatesProgramAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }

    /// <summary>
    /// This attribute may be applied several times to one class, and it is marked with itself to
    /// require that the classes it decorates derive from Attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// With params, applying the attribute with no types gives an empty array, so BaseTypes
        /// then yields nothing rather than null.
        /// </summary>
        public BaseTypeRequiredAttribute(params Type[] baseTypes)
        {
            myBaseTypes = baseTypes;
        }

        /// <summary>
        /// Exposes the same array the constructor received, typed as IEnumerable&lt;Type&gt;.
        /// </summary>
        public IEnumerable<Type> BaseTypes => myBaseTypes;

        private readonly Type[] myBaseTypes;
    }
}
