/*
 * Xamarin.Forms Switch subclass with an empty constructor and no added members.
 */
using Xamarin.Forms;

namespace DipendenteAppCross.Core
{
    public class CustomSwitch : Switch
    {
        public CustomSwitch()
        {
        }
    }
}
