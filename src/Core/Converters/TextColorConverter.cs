using System;
using Xamarin.Forms;

namespace DipendenteAppCross.Core.Converters
{
    class TextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var color = Color.DarkOrange;
            if (Equals(value, null)) return null;

            int codice = (int)value;

            if (codice == 0 || codice == -1)
            {
                color = Color.Orange;
            }
            if (codice == 1)
            {
                color = Color.Green;
            }
            if (codice == 2)
            {
                color = Color.Red;
            }
            if (codice == 6)
            {
                color = Color.Red;
            }
            if (codice == 7)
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
