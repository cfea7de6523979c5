using System;

namespace Garvelin.Common
{
    public delegate T2 TypeConvert<T1, T2>(T1 t);

    public delegate TRet Function<TParam0, TRet>(TParam0 param);

    public delegate TRet Function<TParam0, TParam1, TRet>(TParam0 param0, TParam1 param1);

    public delegate void Procedure();

    public delegate void Procedure<in T>(T t);

    // ReSharper disable InconsistentNaming
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 7, all three kinds; enums may refer to members declared later.
        /// </summary>
        Default = Access | Assign | Instantiated,
        /// <summary>Implicitly used as accessable (field, method or property)</summary>
        Access = 1,
        /// <summary>Value assigned (set by runtime)</summary>
        Assign = 2,
        /// <summary>Instantiated dynamically by runtime</summary>
        Instantiated = 4
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default is Itself (1), not WithMembers (3).
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>Members of entity marked with attribute are considered implicitly used</summary>
        Members = 2,
        /// <summary>Entity marked with attribute and all its members considered implicitly used</summary>
        WithMembers = Itself | Members
    }

    public enum LogLevel
    {
        /// <summary>
        /// Undefined is 0, so an unset LogLevel reads as Undefined.
        /// </summary>
        Undefined,
        Error,
        Information,
        Verbose,
        Debug,
        /// <summary>
        /// The values are not in severity order, so comparing them numerically does not rank
        /// severity.
        /// </summary>
        Warning,
        Critical
    }

    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }
}
