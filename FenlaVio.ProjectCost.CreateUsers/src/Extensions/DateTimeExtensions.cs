/*
 * Normalizes DateTime values around a sentinel of 1900-01-01 that stands for "no date". Dates lose
 * their time of day, times are placed on the sentinel day, values earlier than the sentinel are
 * clamped to it, and sentinel dates turn back into null. The nullable overloads pass null through
 * unchanged.
 */
namespace FenlaVio.ProjectCost.CreateUsers.Extensions
{
	using System;
	using System.Diagnostics;

	[DebuggerStepThrough]
	static class DateTimeExtensions
	{
		internal static DateTime Empty
		{
			// A new value is built on each read, and every other method compares against it, so
			// changing it changes what counts as empty.
			get { return new DateTime(1900, 1, 1); }
		}

		internal static DateTime GetDate(this DateTime dateTimeValue)
		{
			// Zero ticks is default(DateTime), which maps to the sentinel rather than to midnight
			// of year 1.
			if (dateTimeValue.Ticks == 0)
				return Empty;
			return new DateTime(dateTimeValue.Year, dateTimeValue.Month, dateTimeValue.Day, 0, 0, 0);
		}

		internal static DateTime? GetDate(this DateTime? dateTimeValue)
		{
			if (!dateTimeValue.HasValue)
				return null;
			if (dateTimeValue.Value.Ticks == 0)
				return Empty;
			return new DateTime(dateTimeValue.Value.Year, dateTimeValue.Value.Month, dateTimeValue.Value.Day, 0, 0, 0);
		}

		internal static DateTime GetTime(this DateTime dateTimeValue)
		{
			// Milliseconds are dropped and the date becomes the sentinel, so 14:30:15.250 comes
			// back as 14:30:15 on 1900-01-01.
			return new DateTime(1900, 1, 1, dateTimeValue.Hour, dateTimeValue.Minute, dateTimeValue.Second);
		}

		internal static DateTime? GetTime(this DateTime? dateTimeValue)
		{
			if (!dateTimeValue.HasValue)
				return null;
			return new DateTime(1900, 1, 1, dateTimeValue.Value.Hour, dateTimeValue.Value.Minute, dateTimeValue.Value.Second);
		}

		internal static DateTime ReplaceTime(this DateTime dateValue, DateTime timeValue)
		{
			// Keeps whole seconds only, and the result's Kind is Unspecified whatever the inputs
			// were.
			return new DateTime(dateValue.Year, dateValue.Month, dateValue.Day, timeValue.Hour, timeValue.Minute, timeValue.Second);
		}

		internal static DateTime ToGpDate(this DateTime dateValue)
		{
			// Anything earlier than the sentinel, including default(DateTime), is clamped to it,
			// and later values lose their time of day.
			if (dateValue < Empty)
				return Empty;
			return dateValue.GetDate();
		}

		internal static DateTime? ToNullIfEmpty(this DateTime dateValue)
		{
			// Only the date part is compared, so any time on the sentinel day counts as empty,
			// while a non-empty value is returned with its time kept.
			if (dateValue.GetDate() == Empty)
				return null;
			return dateValue;
		}

		internal static DateTime? ToNullIfEmpty(this DateTime? dateValue)
		{
			if (!dateValue.HasValue || dateValue.Value.GetDate() == Empty)
				return null;
			return dateValue;
		}

		internal static DateTime ToUnspecifiedKind(this DateTime dateTimeValue)
		{
			// Only the Kind label changes; the ticks stay the same and no time zone conversion
			// happens.
			return DateTime.SpecifyKind(dateTimeValue, DateTimeKind.Unspecified);
		}
	}
}
