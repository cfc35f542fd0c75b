/*
 * Shows an employee's shift-change requests, loaded by the view model's RefreshCommand each time
 * the page appears. The page's button looks up the selected employee through RestService and opens
 * AddCambio for a new request. Tapping a list row opens DettaglioCambioTurno for that request.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using System.Collections.Generic;
using System;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core;


namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CambioTurno : BaseContent
    {
        /// <summary>
        /// The parameterless constructor always removes the indietro toolbar item; passing true to
        /// the other overload keeps it.
        /// </summary>
        public CambioTurno()
        {
            InitializeComponent();
            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            ToolbarItems.Remove(indietro);

        }
        public CambioTurno(bool viewToolbarItem)
        {
            InitializeComponent();
            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            if (!viewToolbarItem)
                ToolbarItems.Remove(indietro);
        }

        /// <summary>
        /// Metodo che viene eseguito quando la view viene mostrata a video.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-enables the button that Cambio_Clicked disables, so it works again after
            // returning from AddCambio.
            btnCambioTurno.IsEnabled = true;

            this.viewModel.RefreshCommand.Execute(null);
        }

        private async void Cambio_Clicked(object sender, EventArgs e)
        {
            // Disabled before the awaited lookup so repeated taps cannot push several AddCambio
            // pages.
            btnCambioTurno.IsEnabled = false;

            string IdDipendente = UserPreferences.LoadUserSelected();
            Dipendente dip = await new RestService(false).FindInfoDipendenteByIdDipendente(IdDipendente);

            await this.Navigation.PushAsync(new AddCambio(dip));
        }

        private async void LstCambio_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var Wrapper = e.SelectedItem as WrapperRichiestaCambioTurno;
            // Setting SelectedItem to null below fires this handler again with a null item, which
            // this check skips; clearing lets the same row be tapped again.
            if (Wrapper != null)
            {
                await this.Navigation.PushAsync(new DettaglioCambioTurno(Wrapper));
            }
            ((ListView)sender).SelectedItem = null;
        }

        private void indietro_Clicked(object sender, EventArgs e)
        {
            // Closes the top modal page of the application's main page; the returned task is not
            // awaited.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
