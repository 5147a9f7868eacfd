using System;

namespace TemplateObjet.API
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Returns the first day of the week that the specified
		/// date is in using the current culture. 
		/// </summary>
		public static DateTime StartOfWeek(this DateTime d)
		{
			// Example: culture starting Monday (1), d a Sunday (0): 1 > 0, so adds 1-0-7 = -6
			// days, the Monday before.
			int firstDayOfWeek = (int)System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			int dayOfWeek = (int)d.DayOfWeek;
			if (firstDayOfWeek > dayOfWeek)
			{
				return d.AddDays(firstDayOfWeek - dayOfWeek - 7);
			}
			else
			{
				return d.AddDays(-1 * (dayOfWeek - firstDayOfWeek));
			}
		}

		/// <summary>
		/// Returns the first day of the specified month  
		/// </summary>
		public static DateTime FirstDayOfMonth(this DateTime dateTime)
		{
			// Time of day and Kind are dropped.
			return new DateTime(dateTime.Year, dateTime.Month, 1);
		}
		public static DateTime GetNextDateForDay(this DateTime startDate, DayOfWeek desiredDay)
		{
			return startDate.AddDays(DaysToAdd(startDate.DayOfWeek, desiredDay));
		}
		public static DateTime GetPrevDateForDay(this DateTime startDate, DayOfWeek desiredDay)
		{
			var AjoutJour = DaysToAdd(startDate.DayOfWeek, desiredDay);
			// Same weekday gives the same date; otherwise the strictly earlier occurrence.
			return startDate.AddDays(AjoutJour).AddDays(-7);
		}
		public static int DaysToAdd(DayOfWeek current, DayOfWeek desired)
		{
			var currDayOfWeek = (int)current;
			var desiredDay = (int)desired;
			var daysToAdd = 7 - currDayOfWeek + desiredDay;
			// Result is 1..7: the same weekday gives 7, a week ahead, never 0.
			return daysToAdd <= 7 ? daysToAdd : daysToAdd % 7;
		}
	}
}
