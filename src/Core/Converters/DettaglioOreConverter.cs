/*
 * Turns a duration string into a bool for a binding, false only for the exact text "00:00:00".
 * ConvertBack is not supported.
 */
using System;
using Xamarin.Forms;
using System.Globalization;
using DipendenteAppCross.Core.Models;

namespace DipendenteAppCross.Core.Converters
{
    public class DettaglioOreConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool returnValue = false;
            if (Object.Equals(value, null))
                return null;

            var dett = value as String;

			if (dett != null)
			{
				// The test is an exact string match, so "00:00:00" gives false while "0:00:00" or
				// "00:00" give true. Non-string values give false and null gives null.
				if (dett != "00:00:00")
				{
					returnValue = true;
				}
				else
				{
					returnValue = false;
				}
			}

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
