/*
 * Binding converter that formats a DateTime with the custom format passed as the converter
 * parameter, so "HH:mm" gives 14:05.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Torlelia.Dorlavan.Core
{
	public class DateTimeFormatValueConverter : MvxValueConverter<DateTime, string>
	{
		protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
		{
			string format = parameter as string;

			// A missing, empty or non-string parameter falls back to default ToString output.
			if (string.IsNullOrEmpty(format))
			{
				return value.ToString();
			}

            return value.ToString(format);
		}
	}
}
