/*
 * Derives a ContentPage that adds nothing and has an empty constructor.
 */
using Xamarin.Forms;

namespace DipendenteAppCross.Core.Models
{
    public class BasicContentPage : ContentPage
    {
        public BasicContentPage()
        {
        }
    }
}
