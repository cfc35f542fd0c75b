/*
 * Initializes the page's XAML, gives its view model the saved selected employee id, then runs the
 * view model's refresh command when the page is constructed.
 */
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.ViewModels;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalitaTurnazione : BaseContent
    {
        public ModalitaTurnazione()
        {
            InitializeComponent();
            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            // Runs with a null parameter right after the id is assigned, so loading starts as soon
            // as the page is built.
            viewModel.RefreshCommand.Execute(null);
        }
    }
}
