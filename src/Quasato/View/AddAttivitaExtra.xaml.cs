/*
 * A page that builds an extra activity from a copied activity plus a type chosen in a picker,
 * sends it to the server and then closes. The constructor fills the picker from the copy's type
 * list. The save handler combines the copy and the selection into a new record, posts it, shows
 * the server's message and pops the page once the alert is dismissed. Cancel pops the page without
 * saving.
 */
using System;
using System.Threading.Tasks;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.Quasato.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAttivitaExtra : BaseContent
    {
        public AttivitaOdgMobile AttivitaCopia { get; set; }

        public AddAttivitaExtra(AttivitaOdgMobile AttivitaCopia)
        {
            InitializeComponent();
            
            this.AttivitaCopia = AttivitaCopia;

            // If the copy is null or has no types, the picker has no items, so nothing can be
            // selected and saving returns at its first check.
            if (this.AttivitaCopia != null &&
                this.AttivitaCopia.LstTipoAttivita != null &&
                this.AttivitaCopia.LstTipoAttivita.Count > 0)
            {
                tipoAttivitaPicker.ItemsSource = this.AttivitaCopia.LstTipoAttivita;
            }
        }

        private async void SaveExtra_Clicked(object sender, EventArgs e)
        {
            // Without a copy or a selected type, the save returns silently with no message to the
            // user.
            if (AttivitaCopia == null || !(tipoAttivitaPicker.SelectedItem is TipoAttivitaMobile))
                return;

            // This equals today at midnight; using it for both begin and end makes the extra
            // activity span a single day.
            DateTime now = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);

            AttivitaOdgMobile AttivitaExtra = new AttivitaOdgMobile();

            AttivitaExtra.IdDipendente = UserPreferences.LoadUserSelected();
            AttivitaExtra.DataBegin = now;
            AttivitaExtra.DataEnd = now;
            // The service and associated node come from the copy, while the type id, description
            // and code come from the picker selection.
            AttivitaExtra.IdServizio = AttivitaCopia.IdServizio;

            AttivitaExtra.IdTipoAttivita = (tipoAttivitaPicker.SelectedItem as TipoAttivitaMobile).Id;
            AttivitaExtra.Descrizione = (tipoAttivitaPicker.SelectedItem as TipoAttivitaMobile).Descrizione;
            AttivitaExtra.IdNodoAssociato = AttivitaCopia.IdNodoAssociato;
            AttivitaExtra.Codice = (tipoAttivitaPicker.SelectedItem as TipoAttivitaMobile).Codice;

            try
            {
                Core.Services.RestService rs = new Core.Services.RestService(false);
                Core.Models.GeneralResult result = await rs.SaveAttivitaExtra(AttivitaExtra);
                // A null result shows no alert and leaves the page open.
                if (result != null)
                {
                    // The async lambda becomes an Action, so ShowAlert starts the pop but does not
                    // wait for it to finish.
                    await ShowAlert(result.Message, Properties.Resources.AlertRichiestaCompletata, "Ok", async () =>
                    {
                        await Navigation.PopAsync();
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures from the REST call are passed to ErrorHelper and the page stays open.
                ErrorHelper.ManageError(ex);
            }
        }

        private async void Annulla_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async Task ShowAlert(string message, string title, string buttonText, Action afterHideCallback)
        {
            await DisplayAlert(title, message, buttonText);
            // The callback runs only after the user closes the alert.
            afterHideCallback?.Invoke();
        }
    }
}
