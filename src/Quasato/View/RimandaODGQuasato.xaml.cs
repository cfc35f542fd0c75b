/*
 * Takes a service number, stores it on the view model and runs its refresh command; choosing a
 * list row opens a detail page for that agenda item, then the row is deselected.
 */
using System;
using DipendenteAppCross.Core.Models;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RimandaODGQuasato : Core.View.BaseContent
    {
        public RimandaODGQuasato(string numeroServizio )
        {
            InitializeComponent();
            viewModel.NumeroServizio = numeroServizio;
            viewModel.RefreshRimandaCommand.Execute(null);
        }
        
        private async void LstODGRimanda_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var Odg = e.SelectedItem as OrdineDelGiorno;
            viewModel.SelectedItem = Odg;
            // Resetting the selection to null below raises this handler again with a null item,
            // and this check skips it instead of opening a page.
            if (Odg != null)
            {
                var dettODG = new DettaglioRimandaOdgQuasato(Odg);
                await Navigation.PushAsync(dettODG);
            }
            ((ListView)sender).SelectedItem = null;
        }
    }
}
