using System;
using System.Globalization;
using Android.Graphics;
using MvvmCross.Converters;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// Turns image bytes (such as a profile photo) into a bitmap for an image view; no bytes give
    /// no bitmap.
    /// </summary>
    public class InMemoryImageValueConverter : MvxValueConverter<byte[], Bitmap>
    {
        protected override Bitmap Convert(byte[] value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : BitmapFactory.DecodeByteArray(value, 0, value.Length);
        }
    }
}
