/*
 * Formats a span as h:mm:ss using only its Hours component, so 25 hours shows as "1:00:00".
 */
using System;

namespace Garvelin.iOS.Common
{
	public class  DateTimeHelper
	{
		public static string FormattedTimeSpan (TimeSpan span)
		{
			return string.Format ("{0:0}:{1:00}:{2:00}",
				span.Hours,
				span.Minutes,
				span.Seconds);
		}
	}
}
