/*
 * Shows the entries stored on the device for one service number as a list, and opens a detail page
 * when one is tapped. Each constructor first sets control visibility from the saved user settings,
 * then fills the view model with the selected employee, the service number and a back reference to
 * the page. The list comes either from local storage through SetListaQuasato or from the view
 * model's RefreshCommand. The tapped entry's entry and exit counts choose which detail page opens.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;
using Plugin.Connectivity;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimbratureQuasato : Core.View.BaseContent
    {

        public string NumeroServizio { get; set; }
        public bool FlAbilitaExtra;
        public bool FlCambioTurnoAutomatico;

        public TimbratureQuasato(string NumeroServizio)
        {
            InitializeComponent();
            SetAbilitazioni();
            this.viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            this.viewModel.NumeroServizio = NumeroServizio;
            this.NumeroServizio = NumeroServizio;
            viewModel.Pagina = this;
      
            // This constructor always fills the list from local storage, whatever the
            // connectivity.
            SetListaQuasato();
        }

        public TimbratureQuasato(string NumeroServizio, bool FlAbilitaExtra, bool FlCambioTurnoAutomatico)
        {
            InitializeComponent();
			SetAbilitazioni();
			this.viewModel.IdDipendente = UserPreferences.LoadUserSelected();
			this.viewModel.NumeroServizio = NumeroServizio;
            this.NumeroServizio = NumeroServizio;
			viewModel.Pagina = this;

            // This runs after SetAbilitazioni, so the flag passed in overrides the OPE1 setting
            // for the Extra button.
            this.btnExtra.IsVisible = FlAbilitaExtra;
            this.FlAbilitaExtra = FlAbilitaExtra;
            this.FlCambioTurnoAutomatico = FlCambioTurnoAutomatico;
            // The refresh command runs only when automatic shift change is off and the device is
            // online; in every other case the stored list is used.
            if (!FlCambioTurnoAutomatico && CrossConnectivity.Current.IsConnected)
            {
                viewModel.RefreshCommand.Execute(null);
            }
            else
            {
                SetListaQuasato();
            }
        }

        private void SetListaQuasato()
        {
            var odgQuasato = new List<OrdineDelGiorno>();
            var lstQuasato = UserPreferences.LoadOdgsQuasato();

            if (GeneralUtil.IsFilledList(lstQuasato))
            {
                foreach (var item in lstQuasato)
                {
                    // Only entries whose Riga equals this page's service number are kept; a null
                    // or empty stored list gives an empty list and IsEmpty true.
                    if (item.Riga == NumeroServizio)
                    {
                        // An entry is coloured green only when it has at least one entry and one
                        // exit punch; the colour is set on the loaded object itself.
                        if (item.CountTimbraturaEntrata > 0 && item.CountTimbraturaUscita > 0)
                        {
                            item.ColorOdg = Color.Green;
                        }
                        odgQuasato.Add(item);
                    }
                }
            }
            viewModel.LstODGTimbrature = odgQuasato;
            viewModel.IsEmpty = !GeneralUtil.IsFilledList(odgQuasato);
                
        }

		protected override void OnAppearing()
		{
			base.OnAppearing();
        }


        async void setDettaglioOdg(OrdineDelGiorno Odg)
		{
			viewModel.SelectedItem = Odg;

            // A null entry only clears the view model's selection, which happens when the handler
            // below resets the list selection.
            if (Odg != null)
            {
                if (!FlCambioTurnoAutomatico)
                {
                    var dettODG = new DettaglioQuasato(Odg, true);
                    await Navigation.PushAsync(dettODG);
                }
                else
                {
                    // With automatic shift change the counts pick the page, e.g. entry 1 and exit
                    // 0 opens the editable detail, entry 2 and exit 1 opens the read-only detail
                    // with false.
                    if (Odg.CountTimbraturaEntrata == 0)
                    {
                        var dettODG = new DettaglioQuasato(Odg, true);
                        await Navigation.PushAsync(dettODG);
                    }
                    if (Odg.CountTimbraturaEntrata > 0 && Odg.CountTimbraturaUscita == 0)
                    {
                        var dettODG = new DettaglioQuasatoEditabile(Odg);
                        await Navigation.PushAsync(dettODG);
                    }
                    if (Odg.CountTimbraturaEntrata > 0 && Odg.CountTimbraturaUscita > 0)
                    {
                        var dettODG = new DettaglioQuasato(Odg, false);
                        await Navigation.PushAsync(dettODG);
                    }
                }
            }
		}

        void LstODGTimbratureQuasato_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
           // Setting SelectedItem to null lets the same row be tapped again and raises this
           // handler once more with a null item.
           var item = e.SelectedItem as OrdineDelGiorno;

            setDettaglioOdg(item);

            ((ListView)sender).SelectedItem = null;
        }

        void SetAbilitazioni()
        {
            var setting = UserPreferences.LoadSettings();

            if (setting != null && setting.LstFunzioni != null && setting.LstFunzioni.Count > 0)
            {
                foreach (var fun in setting.LstFunzioni)
                {
                    // When several functions share a code, the last one in the list decides the
                    // visibility.
                    if (fun.TipoAbilitazione.Codice.Equals(CacheConstants.OPE8))
                    {
                        noAbilitato.IsVisible = !fun.FlAbilitato;
                        lstODGTimbratureQuasato.IsVisible = fun.FlAbilitato;
                        buttonA.IsVisible = fun.FlAbilitato;
                    }
                    if (fun.TipoAbilitazione.Codice.Equals(CacheConstants.OPE1))
                    {
                        btnExtra.IsVisible = fun.FlAbilitato;
                    }
                }
            }

        }

        async void BtnExtra_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AddOdgExtra(NumeroServizio));
        }

        async void btnODGNonGestiti_ClickedAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RimandaODGQuasato(NumeroServizio));
        }
    }
}
