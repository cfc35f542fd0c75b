using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.DipendenteApp.ViewModels;
using DipendenteAppCross.Properties;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestioneAssenze : BaseContent
    {
        /// <summary>
        /// costruttore della view.
        /// il parametro indica se il toolbaritem con il nome indietro dovrà essere visualizzato o meno.
        /// il toolbaritem serve per quando si riapre la view da un'altra pagina.
        /// se invece questa view è quella principale con il menu a scomparsa, non serve.
        /// </summary>
        /// <param name="viewToolbarItem">se true, visualizza toolbaritem indietro</param>
        public GestioneAssenze(bool viewToolbarItem)
        {
            InitializeComponent();

            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            viewModel.RefreshCommand.Execute(null);

            if (!viewToolbarItem)
            {
                ToolbarItems.Remove(indietro);
            }
        }

        public GestioneAssenze()
        {
            InitializeComponent();

            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            viewModel.RefreshCommand.Execute(null);
            // same as passing false: this page is the main one, so the back item is always
            // removed.
            ToolbarItems.Remove(indietro);
        }

        private async void LstAssenze_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var w = e.SelectedItem as WrapperRichiestaAssenza;

            var LstAssenze = await new RestService(false).FindTipoAssenze();

            // clearing the selection at the end raises this event again with a null item, so w is
            // null on that pass and no page is pushed.
            if (w != null)
            {
                await Navigation.PushAsync(new AddAssenza(w, LstAssenze, Properties.Resources.TitleRichiestaAssenza1 + w.Numero));
            }

            ((ListView)sender).SelectedItem = null;
        }

        private async void Add_Assenza_Clicked(object sender, EventArgs e)
        {
            var LstAssenze = await new RestService(false).FindTipoAssenze();
            // a null item tells AddAssenza to create a new request.
            await Navigation.PushAsync(new AddAssenza(null, LstAssenze, Properties.Resources.TitleRichiestaAssenza2));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // reloads the selected employee and refreshes on every appearance, so the list is
            // current again after returning from AddAssenza.
            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            viewModel.RefreshCommand.Execute(null);
        }

        private void indietro_Clicked(object sender, EventArgs e)
        {
            // the back item closes a modal on the main page's navigation stack, so this page is
            // expected to have been opened modally.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
