/*
 * Extension methods that round a TimeSpan or DateTime to whole seconds and format a TimeSpan as a
 * clock string with an optional sign.
 */
using System;

namespace Garvelin.iOS.Common
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Math.Round rounds halves to even, so 2.5 s becomes 2 s and 3.5 s becomes 4 s.
		/// </summary>
		public static TimeSpan RoundSeconds (this TimeSpan tsOriginal)
		{
			return TimeSpan.FromSeconds(Math.Round(tsOriginal.TotalSeconds));
		}

		/// <summary>
		/// For example, -(1h 5m 3s) gives "-1:05:03", and 90 s without showHours gives "01:30".
		/// </summary>
		public static string ToFormattedString(this TimeSpan span, bool showHours, bool showSign = false)
		{
			var prefix = span.Ticks < 0 ? "-" : showSign ? "+" : "";
			var absSpan = TimeSpan.FromTicks(Math.Abs(span.Ticks));

			// Days are never shown.
			if(showHours || absSpan.Hours >= 1)
			{
				return string.Format("{3}{0:0}:{1:00}:{2:00}", absSpan.Hours, absSpan.Minutes, absSpan.Seconds, prefix);
			}

			return string.Format("{2}{0:00}:{1:00}", absSpan.Minutes, absSpan.Seconds, prefix);
		}

		/// <summary>
		/// Adding 500 ms and then truncating rounds halves up: .500 goes to the next second and
		/// .499 stays. The Kind is kept.
		/// </summary>
		public static DateTime RoundSeconds (this DateTime dtOriginal)
		{
			DateTime dtResult = dtOriginal.AddMilliseconds(500);
			dtResult = new DateTime(dtResult.Year, dtResult.Month, dtResult.Day, dtResult.Hour, dtResult.Minute, dtResult.Second, dtOriginal.Kind);

			return dtResult;
		}
	}
}
