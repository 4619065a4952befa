/*
 * Binding converter that picks the filled or empty pin drawable for the pin position given as the
 * converter parameter; for example "2" asks FieldFilled(2), and a missing or non-numeric parameter
 * yields 0.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    public class PincodeDrawableValueConverter : MvxValueConverter<PincodeModel, int>
    {
        protected override int Convert(PincodeModel value, Type targetType, object parameter, CultureInfo culture)
        {
             if (int.TryParse(parameter?.ToString(), out int position))
            {
                if (value.FieldFilled(position))
                {
                    return Resource.Drawable.filled_pin;
                }
                else
                {
                    return Resource.Drawable.empty_pin;
                }
            }
             return 0;
        }
    }
}
