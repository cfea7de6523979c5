using System;

namespace Garvelin.Common
{
    /// <summary>
    /// Turns a timestamp into short, human-friendly local-time text whose wording depends on how
    /// many calendar days ago it falls. Both methods first convert the input to local time, then
    /// compare local calendar dates with today. The result uses plain time for today (or future
    /// dates), "Yesterday" for one day back, the weekday name for two to six days back, and a full
    /// date for anything older.
    /// </summary>
    public static class FancyDateFormatter
    {
		public static string GetFormattedDate1(DateTime date) {
			DateTime localDate = date.ToLocalTime();
			// A value marked as UTC is converted with TimeZoneInfo. Local values pass through
			// ToLocalTime unchanged, and Unspecified values are treated by ToLocalTime as UTC.
			if (date.Kind == DateTimeKind.Utc) {
				localDate = TimeZoneInfo.ConvertTime(date, TimeZoneInfo.Local);
			}

			var lastPosted = localDate.ToString("HH:mm");
			var postedTime = lastPosted;
			// Counts whole calendar days, not elapsed hours. Something posted at 23:50 yesterday
			// gives 1 at 00:10 today, while a future date gives a negative value and keeps the
			// bare time.
			var difference = (int)(DateTime.Now.Date - localDate.Date).TotalDays;
			if( difference == 1 )
				postedTime = string.Format("Yesterday {0}",lastPosted);
			else if ( difference > 1) {
				if( difference < 7 ) {
					// DayOfWeek.ToString gives the enum's English name, such as "Tuesday",
					// whatever the current culture is.
					string day = localDate.DayOfWeek.ToString();
					postedTime = string.Format("{0} {1}",day,lastPosted);
				} else {
					postedTime = localDate.ToString("dd-MM HH:mm");
				}
			}
			return postedTime;
		}


		/// <summary>
		/// Follows the same day buckets as GetFormattedDate1, but labels today with "Today at" and
		/// can include seconds.
		/// </summary>
		public static string GetFormattedDate2(DateTime date, bool includeSeconds = true) {
			DateTime localDate = date.ToLocalTime();

			if (date.Kind == DateTimeKind.Utc) {
				localDate = TimeZoneInfo.ConvertTime(date, TimeZoneInfo.Local);
			}

			var format = "HH:mm";

			if (includeSeconds) {
				format = "HH:mm:ss";
			}

			var lastPosted = localDate.ToString(format);
			var postedTime = string.Format("Today at {0}",lastPosted);
			var difference = (int)(DateTime.Now.Date - localDate.Date).TotalDays;
			if (difference == 1) {
				postedTime = string.Format("Yesterday at {0}", lastPosted);
			} else if (difference > 1) {
				if (difference < 7) {
					string day = localDate.DayOfWeek.ToString();
					postedTime = string.Format("{0} at {1}",day,lastPosted);
				} else {
					// At seven or more days back, the date uses the current culture's short date
					// pattern "d", followed by the time in the chosen format.
					postedTime = string.Format("{0} {1}", localDate.ToString("d"), localDate.ToString(format));
				}
			}

			return postedTime;
		}
    }
}
