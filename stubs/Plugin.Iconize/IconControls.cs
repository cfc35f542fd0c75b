// Stands in for Plugin.Iconize's controls: IconLabel : Label and IconButton : Button, whose Text is an icon key
// (e.g. "md-search"); Icon gives the icon the key names among the modules given to Iconize.With (null if unknown).
using Xamarin.Forms;

namespace Plugin.Iconize
{
    public class IconLabel : Label
    {
        public IIcon Icon => Iconize.FindIconForKey(Text);
    }

    public class IconButton : Button
    {
        public IIcon Icon => Iconize.FindIconForKey(Text);
    }
}
