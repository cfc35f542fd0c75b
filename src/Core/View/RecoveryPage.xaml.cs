/*
 * Code-behind for a XAML page built on BaseContent, with its markup compiled at build time.
 */
using DipendenteAppCross.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DipendenteAppCross.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecoveryPage : BaseContent
    {
        public RecoveryPage()
        {
            // Builds the controls declared in the paired XAML, so the page has no content without
            // this call.
            InitializeComponent();
        }        
    }
}
