namespace FenlaVio.ProjectCost.CreateUsers.Extensions
{
	using System;
	using System.Diagnostics;

	[DebuggerStepThrough]
	static class StringExtensions
	{
		/// <summary>
		/// Reads a setting as a boolean; a missing or unreadable value gives the default.
		/// </summary>
		internal static bool ToBoolean(this string value, bool defaultValue)
		{
			bool result;
			return bool.TryParse(value?.Trim(), out result) ? result : defaultValue;
		}

		/// <summary>
		/// Reads a setting as an integer; a missing or unreadable value gives the default.
		/// </summary>
		internal static int ToInt(this string value, int defaultValue)
		{
			int result;
			return int.TryParse(value?.Trim(), out result) ? result : defaultValue;
		}

		/// <summary>
		/// Keeps at most the given number of characters: the first ones for a positive length, the
		/// last ones for a negative length.
		/// </summary>
		internal static string Truncate(this string value, int length)
		{
			int size = Math.Abs(length);
			if (value == null || value.Length <= size)
				return value;
			return length < 0 ? value.Substring(value.Length - size) : value.Substring(0, size);
		}
	}
}
