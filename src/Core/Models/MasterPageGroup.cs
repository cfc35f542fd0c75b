using System.Collections.Generic;

namespace DipendenteAppCross.Core.Models
{
    // Define a group class that inherits from a list and includes properties for the title and the icon of the group.
    public class MasterPageGroup : List<MasterPageItem>
    {
        public string TitleGroup { get; set; }
        public string ImageIcon { get; set; }
        /// <summary>
        /// Items are added through the inherited List methods.
        /// </summary>
        public MasterPageGroup(string title)
        {
            TitleGroup = title;
        }

        public override string ToString()
        {
            // Throws when TitleGroup is null.
            return TitleGroup.ToString();
        }
    }
}
