/*
 * Menu entry for a master page with a title, an icon, the page type to open and layout settings.
 * Its color follows FlAbilitato unless a color is set.
 */
using System;
using Xamarin.Forms;

namespace DipendenteAppCross.Core.Models
{
    /// <summary>
    /// A class which represents a menu item in MasterPage.
    /// </summary>
    ///
    public class MasterPageItem
    {
        #region privete variable
        /// <summary>
        /// Backing value for ColorEnable. While it stays Color.Default, the getter computes a color
        /// instead of returning this value.
        /// </summary>
        Color colorEnable;
        #endregion
        /// <summary>
        /// Display title name.
        /// </summary>
        public string Title { set; get; }

        /// <summary>
        /// IconSource to display.
        /// </summary>
        public string IconSource { set; get; }

        /// <summary>
        /// Target content type.
        /// </summary>
        public Type TargetType { set; get; }

        public Style ItemStyle { get; set; }

        public FontAttributes FontAttribute { get; set; }

        public bool Visibile { get; set; }

        public Thickness Padding { get; set; }

        public int RowHeight { get; set; }

        public bool FlAbilitato { get; set; }
        public Color ColorEnable
        {
            get
            {
                // With nothing assigned, FlAbilitato false gives Color.LightGray and FlAbilitato
                // true gives #6d5f79. Assigning Color.Default brings back the computed color.
                if (!colorEnable.IsDefault)
                {
                    return colorEnable;
                }
                Color Color = Color.FromHex("#6d5f79");
                if (!FlAbilitato)
                {
                    Color = Color.LightGray;
                }
                return Color;
            }
            set { colorEnable = value; }
        }
        public override string ToString()
        {
            return Title;
        }

    }
}
