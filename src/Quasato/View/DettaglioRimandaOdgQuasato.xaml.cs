/*
 * Shows one OrdineDelGiorno through the view model and, when the button is pressed, sends it to
 * SaveRimandaOdg. On an OK result it alerts the user, swaps the master-detail Detail for a fresh
 * home page and removes itself; on any other result it shows the first server message.
 */
using DipendenteAppCross.Properties;
using System;
using DipendenteAppCross.Core.Annotations;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DipendenteAppCross.DipendenteApp.View;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioRimandaOdgQuasato : BaseContent
    {
        public OrdineDelGiorno Odg { get; set; }
        public DettaglioRimandaOdgQuasato([NotNull] OrdineDelGiorno Odg)
        {
            InitializeComponent();
            viewModel.SelectedItem = Odg;
            this.Odg = Odg;
        }

        private async void BtRimanda_OnClicked(object sender, EventArgs e)
        {
            var result = await new RestService(false).SaveRimandaOdg(Odg);
            // A null result ends the handler silently, with no alert.
            if (result != null)
            {
                if (result.TipoResult.Equals(GeneralResult.TIPO_RESULT_OK))
                {
                    await Application.Current.MainPage.DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleInfo,
                        DipendenteAppCross.Properties.Resources.AlertODGRimandatoOK, "OK");
                    var masterDetPage = Application.Current.MainPage as MasterDetailPage;
                    // The (Page) cast gives both branches of the conditional one type:
                    // MainPageQuasato gets HomePageQuasato, any other master page gets HomePage.
                    masterDetPage.Detail = new NavigationPage(masterDetPage is MainPageQuasato ? (Page)new HomePageQuasato() : new HomePage());
                    Navigation.RemovePage(this);
                }
                else
                {
                    // Only the first entry of LstMessageResult is shown.
                    await Application.Current.MainPage.DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleAttenzione,
                        (string)result.LstMessageResult[0], "OK");
                }
            }
        }
    }
}
