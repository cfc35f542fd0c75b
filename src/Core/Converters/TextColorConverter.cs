/*
 * Turns a request condition code into a text colour for one-way Xamarin.Forms bindings.
 */
using System;
using Xamarin.Forms;
using DipendenteAppCross.DipendenteApp.Models;

namespace DipendenteAppCross.Core.Converters
{
    class TextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Codes matching none of the checks below keep this DarkOrange default.
            var color = Color.DarkOrange;
            if (Equals(value, null)) return null;

            // Unboxing requires a boxed int, so a long or a string value throws
            // InvalidCastException.
            int codice = (int)value;

            // The checks are separate ifs, so if two constants were equal the later check would
            // win.
            if (codice == CondizioneRichiesta.CREATO || codice == -1)
            {
                color = Color.Orange;
            }
            if (codice == CondizioneRichiesta.ACCETTO)
            {
                color = Color.Green;
            }
            if (codice == CondizioneRichiesta.RIFIUTO)
            {
                color = Color.Red;
            }
            if (codice == CondizioneRichiesta.ANNULLATO_EASYPLAN)
            {
                color = Color.Red;
            }
            if (codice == CondizioneRichiesta.ANNULLATO_PORTALE)
            {
                color = Color.Red;
            }
            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
