/*
 * Turns an OrdineDelGiorno into a bool for a binding. The result is true when the item is not
 * cancelled and has no real read date. ConvertBack is not supported.
 */
using System;
using Xamarin.Forms;
using System.Globalization;
using DipendenteAppCross.Core.Models;

namespace DipendenteAppCross.Core.Converters
{
    public class BooleanVisibleConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value that is not an OrdineDelGiorno falls through and yields false,
            // while null yields null.
            bool returnValue = false;
            if (Object.Equals(value, null))
                return null;

            var currentOdg = value as OrdineDelGiorno;
                      
            if (currentOdg != null)
            {
				if (currentOdg.FlAnnullato)
                {
                    returnValue = false;
                }
                else if (!currentOdg.DtLettura.HasValue ||
                    (currentOdg.DtLettura.HasValue && DateTime.Compare(currentOdg.DtLettura.Value, new DateTime(1, 1, 1)) == 0))
				{
					// Unread means DtLettura is null or exactly new DateTime(1, 1, 1) at midnight,
					// the value a default DateTime carries. A read date at any other instant gives
					// false.
					returnValue = true;
				}
				else if (currentOdg.DtLettura.HasValue)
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
