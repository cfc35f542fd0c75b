using System;
using Xamarin.Forms;
using System.Globalization;
using DipendenteAppCross.Core.Models;
namespace DipendenteAppCross.Core.Converters
{
    public class IconOdgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String returnValue = "";
            if (Object.Equals(value, null))
                return null;

            var currentOdg = value as OrdineDelGiorno;

            if (currentOdg != null)
            {
				if (currentOdg.FlAnnullato)
				{
					returnValue = "ic_clear_black_24dp.png";
				}
				else if (!currentOdg.DtLettura.HasValue ||
					(currentOdg.DtLettura.HasValue && DateTime.Compare(currentOdg.DtLettura.Value, new DateTime(1, 1, 1)) == 0))
				{
					returnValue = "ic_warning_black_24dp";
				}
				else if (currentOdg.DtLettura.HasValue)
				{
					returnValue = "ic_check_black_24dp";
				}

			}

			if (value.Equals(0) || value.Equals(-1))
			{
				returnValue = "Da Confermare";
			}
			if (value.Equals(1))
			{
				returnValue = "Confermata";
			}
			if (value.Equals(2))
			{
				returnValue = "Rifiutata";
			}
			if (value.Equals(6))
			{
				returnValue = "Annullata da EPW";
			}

			if (value.Equals(7))
			{
				returnValue = "Annullata da Portale";
			}

			return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
