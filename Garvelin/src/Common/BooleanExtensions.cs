using System;

namespace Garvelin.Common
{
    /// <summary>
    /// Extend the Boolean type [to provide string conversions] of Yes/No.
    /// </summary>
    public static class BooleanExtensions
    {
        /// <summary>
        /// Always English text, whatever the culture.
        /// </summary>
        public static String ToYesNoString(this Boolean value)
        {
            return value ? "Yes" : "No";
        }

    }
}
