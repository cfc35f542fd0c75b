/*
 * Home page with one button per app section, each opening that section's page modally inside its
 * own NavigationPage. Each time the page appears, it sets the visibility of three of those buttons
 * from the enablement list in the stored settings.
 */
using System;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : BaseContent
    {
        public HomePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            //pulsanti mostrati come le voci del menu (MasterPage.SetAbilitazioni)
            WrapperConfigurazioneApp Settings = UserPreferences.LoadSettings();
            // With no stored settings or no function list, the buttons keep their current
            // visibility. Each of the codes OPE5, OPE6 and HR15 drives one button, and if a code
            // appears more than once the last entry wins; the Bacheca button is never changed
            // here.
            if (Settings != null && Settings.LstFunzioni != null)
            {
                foreach (AbilitaFunzione abilita in Settings.LstFunzioni)
                {
                    if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.OPE5))
                    {
                        btnGestioneAssenze.IsVisible = abilita.FlAbilitato;
                    }
                    if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.OPE6))
                    {
                        btnCambioTurno.IsVisible = abilita.FlAbilitato;
                    }
                    if (abilita.TipoAbilitazione.Codice.Equals(Core.CacheConstants.HR15))
                    {
                        btnDocumentiPersonali.IsVisible = abilita.FlAbilitato;
                    }
                }
            }

            base.OnAppearing();
        }

        private async void Bacheca_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new Bacheca(true)));
        }

        private async void DocumentiPersonali_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new DocumentiPersonali(true)));
        }

        private async void GestioneAssenze_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new GestioneAssenze(true)));
        }

        private async void CambioTurno_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new CambioTurno(true)));
        }
    }
}
