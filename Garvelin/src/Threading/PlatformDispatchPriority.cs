// ReSharper disable once CheckNamespace
namespace Garvelin.Threading
{
    /// <summary>
    /// Defines priority when dispatching to platform threads.
    /// </summary>
    public enum PlatformDispatchPriority
    {
        /// <summary>
        /// Low-level priority for threading operations
        /// </summary>
        Low,
        /// <summary>
        /// Default/medium priority for threading operations
        /// </summary>
        Default,
        /// <summary>
        /// The same medium priority as Default
        /// </summary>
        Normal = Default,
        /// <summary>
        /// High priority for threading operations
        /// </summary>
        High
    }
}
