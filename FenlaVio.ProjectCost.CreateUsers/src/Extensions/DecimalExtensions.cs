/*
 * Counts the digits after the decimal point by repeatedly shifting the fractional part one place
 * left until nothing is left.
 */
namespace FenlaVio.ProjectCost.CreateUsers.Extensions
{
	using System;
	using System.Diagnostics;

	[DebuggerStepThrough]
	static class DecimalExtensions
	{
		internal static int DecimalPlaces(this decimal value)
		{
			value = Math.Abs(value);
			value -= Math.Truncate(value);
			int decimalPlaces = 0;

			// For example, 1.250 leaves a fraction of 0.250, which goes to 0.50 and then 0, giving
			// 2. Trailing zeros are not counted, and whole numbers give 0.
			for (; value > 0; value *= 10, value -= (int)value)
				++decimalPlaces;

			return decimalPlaces;
		}
	}
}
