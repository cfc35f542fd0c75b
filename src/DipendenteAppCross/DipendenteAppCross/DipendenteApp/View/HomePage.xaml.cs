using System;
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
