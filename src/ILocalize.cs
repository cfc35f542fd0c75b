/*
 * Contract for reading the current culture and setting the app's locale.
 */
using System.Globalization;
namespace DipendenteAppCross
{
    public interface ILocalize
    {
        System.Globalization.CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
