/*
 * Builds a Xamarin.Forms page: after loading its XAML, it copies the caller's id, type, colour and
 * icon into the view model, runs its refresh command, then sets the page title.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.DipendenteApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.View {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ScadenzarioDettaglio : Core.View.BaseContent {
        public ScadenzarioDettaglio (string IdDipendente, string TipoScadenza, string Title, string Icon, Color color) {
            InitializeComponent ();
            viewModel.IdDipendente = IdDipendente;
            viewModel.TipoScadenza = TipoScadenza;
            viewModel.ColorMenu = color;
            viewModel.Icon = Icon;
            // Runs after the four assignments above, so the refresh sees this page's id and
            // scadenza type.
            viewModel.RefreshCommand.Execute (null);
            base.Title = Title;
        }
    }
}
