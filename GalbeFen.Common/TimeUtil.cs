/*
 * Turns a TimeSpan into readable text such as "2 hours 5 mins" or, when abbreviated, "2h 5m",
 * joining the day, hour, minute and second parts with spaces.
 */
using System;

namespace GalbeFen.Common
{
	public class TimeUtil
	{
		#region conversion and stringification
		public static string ToString(TimeSpan ts, bool abbreviated)
		{
			string ret = "";
			string daysText = " day";
			string hoursText = " hour";
			string minsText = " min";
			string secsText = " sec";
			if(abbreviated)
			{
				daysText = "d";
				hoursText = "h";
				minsText = "m";
				secsText = "s";
			}
			if (ts.Days > 0)
			{
				ret = string.Format("{0}{1}", ts.Days, daysText);
				if((ts.Days > 1) && (!abbreviated))
				{
					ret += "s";
				}
			}
			// These Total checks are cumulative, so once a larger unit prints, every smaller one
			// prints too, even at zero. Plural s is added only above 1, so 1 day and 5 seconds
			// gives "1 day 0 hour 0 min 5 secs".
			if (ts.TotalHours >= 1)
			{
				if(!string.IsNullOrWhiteSpace(ret))
				{
					ret += " ";
				}
				ret += string.Format("{0}{1}", ts.Hours, hoursText);
				if (((ts.Hours > 1) && (!abbreviated)))
				{
					ret += "s";
				}
			}
			if (ts.TotalMinutes >= 1)
			{
				if (!string.IsNullOrWhiteSpace(ret))
				{
					ret += " ";
				}
				ret += string.Format("{0}{1}", ts.Minutes, minsText);
				if (((ts.Minutes > 1) && (!abbreviated)))
				{
					ret += "s";
				}
			}
			if (ts.TotalSeconds >= 1)
			{
				if (!string.IsNullOrWhiteSpace(ret))
				{
					ret += " ";
				}
				ret += string.Format("{0}{1}", ts.Seconds, secsText);
				if (((ts.Seconds > 1) && (!abbreviated)))
				{
					ret += "s";
				}
			}
			// The text is empty here only for spans under a second. Half a second gives "500ms", a
			// zero span "0s".
			if(ts.Seconds == 0 && string.IsNullOrEmpty(ret))
			{
				if(ts.Milliseconds > 0)
				{
					ret = string.Format("{0}{1}", ts.Milliseconds, "ms");
				}
				else
				{
					ret = "0s";
				}
			}
			return ret;
		}
		#endregion
	}
}
