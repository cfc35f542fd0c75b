/*
 * Pairs an icon name, a menu label and a colour for one menu entry, all set together through the
 * constructor.
 */
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class MenuScadenza
    {
        /// <summary>
        /// The constructor only copies its arguments; the public setters allow later changes.
        /// </summary>
        public MenuScadenza(string icon, string menu, Color color)
        {
            Icon = icon;
            Menu = menu;
            ColorMenu = color;
        }
        public string Icon { get; set; }

        public string Menu { get; set; }

        public Color ColorMenu { get; set; }
    }
}
