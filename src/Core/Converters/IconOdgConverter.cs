/*
 * Maps a bound value to a string. An OrdineDelGiorno gets an icon name for its cancelled, unread
 * or read state. A value equal to a CondizioneRichiesta member, or to -1, gets a status label.
 * Anything else gives an empty string, null gives null, and ConvertBack is not supported.
 */
using System;
using Xamarin.Forms;
using System.Globalization;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.DipendenteApp.Models;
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
					// The unread test is the same as in BooleanVisibleConvert: DtLettura is null
					// or equals new DateTime(1, 1, 1).
					returnValue = "ic_warning_black_24dp";
				}
				else if (currentOdg.DtLettura.HasValue)
				{
					returnValue = "ic_check_black_24dp";
				}

			}

			// The label checks run after the icon checks and test the raw value, so a later match
			// overwrites an earlier result. -1 is handled the same as CREATO.
			if (value.Equals(CondizioneRichiesta.CREATO) || value.Equals(-1))
			{
				returnValue = "Da Confermare";
			}
			if (value.Equals(CondizioneRichiesta.ACCETTO))
			{
				returnValue = "Confermata";
			}
			if (value.Equals(CondizioneRichiesta.RIFIUTO))
			{
				returnValue = "Rifiutata";
			}
			if (value.Equals(CondizioneRichiesta.ANNULLATO_EASYPLAN))
			{
				returnValue = "Annullata da EPW";
			}

			if (value.Equals(CondizioneRichiesta.ANNULLATO_PORTALE))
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
