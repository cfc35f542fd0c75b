/*
 * Xamarin.Forms SwitchCell subclass with an empty constructor and no added members.
 */
using Xamarin.Forms;

namespace DipendenteAppCross.Core
{
    public class CustomSwitchCell : SwitchCell
    {
        public CustomSwitchCell()
        {
        }
    }
}
