/*
 * Reports whether a number starts with +316, 06 or 00316 once spaces, parentheses and dashes are
 * removed. The result is never null, and a null input throws.
 */
using System.Text.RegularExpressions;

namespace Torlelia.Dorlavan.Core
{
    public static class PhoneExtensions
    {
        public static bool? IsMobileNumber(this string telephoneNumber)
        {
            //remove empty spaces and dashes
            telephoneNumber = Regex.Replace(telephoneNumber, @"(\ *\(*\)*\-*)*", "");

            return telephoneNumber.StartsWith("+316") || telephoneNumber.StartsWith("06") || telephoneNumber.StartsWith("00316");
        }
    }
}
