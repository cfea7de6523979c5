using System;
using System.Diagnostics;
using System.Text;

namespace Garvelin.Common
{

    /// <summary>
    /// Static debug helpers that share an indent level and a timing start point. Every method
    /// carries Conditional("DEBUG"), so calls to them are left out of builds where DEBUG is not
    /// defined at the call site. StartTiming must run before EndTiming for the measured span to
    /// mean anything. Each Indent must be paired with an UnIndent, because the level is a single
    /// shared counter.
    /// </summary>
    public class GarvelinDebug
    {
        static int s_indentLevel;
        static DateTime _timing;

        public GarvelinDebug()
        {
        }
		
        [Conditional("DEBUG")]
        public static void WriteLine(String line)
        {
            StringBuilder builder = new StringBuilder();
            // Prefixes one tab for each current indent level, so two nested Indent calls give two
            // tabs.
            for (int i = 0; i < s_indentLevel; i++)
            {
                builder.Append('\t');
            }
            builder.Append(line);

        }

        [Conditional("DEBUG")]
        public static void WriteLine(String line, params object[] args)
        {
        }

        [Conditional("DEBUG"), DebuggerStepThrough, DebuggerHidden, DebuggerNonUserCode]
        public static void Assert(bool assertion, string message)
        {
        }

        [Conditional("DEBUG")]
        public static void Indent()
        {
            s_indentLevel++;
        }

        [Conditional("DEBUG")]
        public static void Indent(string text)
        {
            s_indentLevel++;
        }

        [Conditional("DEBUG")]
        public static void UnIndent()
        {
            // Nothing stops the level from dropping below zero if UnIndent runs more often than
            // Indent. In that case the loop in WriteLine adds no tabs.
            s_indentLevel--;
        }

        [Conditional("DEBUG")]
        public static void UnIndent(string text)
        {
            s_indentLevel--;
        }

        [Conditional("DEBUG")]
        public static void StartTiming()
        {
            _timing = DateTime.Now;
        }

        [Conditional("DEBUG")]
        public static void EndTiming(string text)
        {
            // Measures the wall-clock time since the most recent StartTiming.
            TimeSpan timeTaken = DateTime.Now - _timing;
        }
    }
}
