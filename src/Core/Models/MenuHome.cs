/*
 * Holds one home menu tile: an icon, a label, a count and the color for that count.
 */
using System;
using Xamarin.Forms;
namespace DipendenteAppCross.Core.Models
{
    public class MenuHome
    {
        public MenuHome(String icon, String menu, Color color, int Count)
        {
            Icon = icon;
            Menu = menu;
            ColorCount = color;
            // The parameter Count shadows the property, so this. is needed.
            this.Count = Count;
        }
        public String Icon { get; set; }
        public int Count { get; set; }
        public String Menu { get; set; }
        public Color ColorCount { get; set; }
    }
}
