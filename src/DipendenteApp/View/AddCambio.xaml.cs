/*
 * A Xamarin.Forms page where the signed-in employee picks one or more of their own day orders
 * (OdG) for a chosen date, then moves on to a DipendentiPicker page to request a shift change. The
 * page loads orders when it is built and again on each date change. It calls RestService.FindOdg,
 * keeps only orders that have a segment id, and switches between the list and an empty-state
 * label. Toggling a switch adds or removes an order in OdgSelected, and that set decides whether
 * RefreshCommand can run. Both RefreshCommand and the save button turn the selection into
 * RichiestaCambioTurnoDett details and fetch candidate employees before pushing the next page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.Properties;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddCambio : BaseContent
    {
        private HashSet<string> SetOdg = new HashSet<string>();
        /// <summary>
        /// Orders chosen by the user: emptied on every reload and filled by SwitchCell_Tapped; its
        /// count gates RefreshCommand.
        /// </summary>
        private HashSet<OrdineDelGiorno> OdgSelected = new HashSet<OrdineDelGiorno>();
        /// <summary>
        /// Rebuilt from OdgSelected each time the page navigates on, then handed to
        /// DipendentiPicker.
        /// </summary>
        private HashSet<RichiestaCambioTurnoDett> ReqDettaglio;
        private Dipendente Richiedente;
        /// <summary>
        /// Read once when the page is created and used as the employee id for FindOdg.
        /// </summary>
        private string IdDipendente = UserPreferences.LoadUserSelected();
        public bool flCaricaOdgByDtPaghe = false;
        public ICommand RefreshCommand { get; set; }


        public AddCambio(Dipendente Richiedente)
        {
            InitializeComponent();

            // Runs before the first load so the OPE21 flag is already set when CaricaOdgPerData
            // passes it to FindOdg.
            SetAbilitazioni();

            Title = Title;

            this.Richiedente = Richiedente;

            // Not awaited: the method runs until its first await, so RefreshCommand may still be
            // null when it reaches ChangeCanExecute, which the null-conditional call tolerates.
            CaricaOdgPerData(this, null);

            // CanExecute needs a non-empty selection, so scegliSostituto stays disabled until a
            // switch is turned on.
            RefreshCommand = new Command(CaricaODGExecute, CaricaODGCanExecute);

            scegliSostituto.Command = RefreshCommand;

            dtPicker.DateSelected += Date_DateSelected;


        }

        /// <summary>
        /// Scans the configured functions for the OPE21 code; if it appears more than once the last
        /// entry wins, and with no config or an empty list the flag stays false.
        /// </summary>
        private void SetAbilitazioni()
        {
            WrapperConfigurazioneApp config = UserPreferences.LoadSettings();

            if (config != null && config.LstFunzioni != null && config.LstFunzioni.Count > 0)
            {
                foreach (AbilitaFunzione item in config.LstFunzioni)
                {
                    if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE21))
                    {
                        flCaricaOdgByDtPaghe = item.FlAbilitato;
                    }
                }
            }
        }

        /// <summary>
        /// metodo chiamato quando si cambia la data di riferimento
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Date_DateSelected(object sender, DateChangedEventArgs e)
        {
            CaricaOdgPerData(this, null);
        }


        /// <summary>
        /// funzione che carica la lista di ordini del giorno
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private async void CaricaOdgPerData(object sender, EventArgs eventArgs)
        {
            try
            {
                // Only today or a later date is queried; a past date shows an alert and leaves the
                // current list and selection as they were.
                if (DateTime.Compare(dtPicker.Date, DateTime.Now.Date) >= 0)
                {
                    // The same date is passed as start and end, so only that single day's orders
                    // come back.
                    List<OrdineDelGiorno> LstOdg = await new RestService().FindOdg(IdDipendente, dtPicker.Date, dtPicker.Date, null, true, flCaricaOdgByDtPaghe, null, true);
                    List<OrdineDelGiorno> LstOdgFiltrati = new List<OrdineDelGiorno>();
                    // Earlier selections belong to the previous date, so they are dropped, and
                    // ChangeCanExecute then disables the command.
                    OdgSelected.Clear();
                    (RefreshCommand as Command)?.ChangeCanExecute();

                    if (GeneralUtil.IsFilledList(LstOdg))
                    {
                        foreach (OrdineDelGiorno item in LstOdg)
                        {
                            // Orders without IdSegmentoDip are skipped because CaricaODGExecute
                            // needs that id to look up substitutes.
                            if (item.IdSegmentoDip != null)
                            {
                                LstOdgFiltrati.Add(item);
                            }
                        }

                        LstOdg = LstOdgFiltrati;
                    }

                    // Always true, since the list is created above; when FindOdg returns nothing
                    // it stays empty and the empty-state label is shown.
                    if (LstOdgFiltrati != null)
                    {
                        if (LstOdgFiltrati.Count == 0)
                        {
                            noOdgSost.IsVisible = true;
                            multipleSelection.IsVisible = false;
                        }
                        else
                        {
                            viewModel.LstODG = new System.Collections.ObjectModel.ObservableCollection<OrdineDelGiorno>(LstOdgFiltrati);

                            multipleSelection.IsVisible = true;
                            noOdgSost.IsVisible = false;
                        }
                    }

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleAttenzione, DipendenteAppCross.Properties.Resources.AlertControllaDate1, "OK");
                }
           
            }
            catch (Exception ex)
            {
                // Failures from the service or the alert go to ErrorHelper instead of escaping the
                // async void method.
                ErrorHelper.ManageError(ex);
            }
        }
        /// <summary>
        /// Builds the same details as CaricaODGExecute, but looks up employees by the requester's
        /// segment and the current time rather than by the first selected order and the picked
        /// date; it also runs with an empty selection once a list has loaded.
        /// </summary>
        private async void SaveCambio_Clicked(object sender, EventArgs e)
        {
            if (viewModel.LstODG != null)
            {
                ReqDettaglio = new HashSet<RichiestaCambioTurnoDett>();

                foreach (OrdineDelGiorno item in OdgSelected)
                {
                    RichiestaCambioTurnoDett req = new RichiestaCambioTurnoDett();

                    req.IdOrdineGiorno = item.IdOrdineGiorno;
                    req.IdDipendente = item.IdDipendente;

                    if (ReqDettaglio == null)
                    {
                        ReqDettaglio = new HashSet<RichiestaCambioTurnoDett>();
                    }

                    ReqDettaglio.Add(req);
                }

                DateTime localTime = DateTime.Now.ToLocalTime();

                List<Dipendente> lstDipendenti = await new RestService().FindInfoDipendenti(Richiedente.IdSegmento, localTime);
                await Navigation.PushAsync(new DipendentiPicker(lstDipendenti, Richiedente, ReqDettaglio, OdgSelected, dtPicker.Date));
            }

        }

        private async void Annulla_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Matches the tapped switch to orders by FullDescrizione, so orders with identical
        /// descriptions toggle together; the HashSet ignores a repeated add or a remove of an
        /// absent order.
        /// </summary>
        private void SwitchCell_Tapped(object sender, EventArgs e)
        {
            SwitchCell s = sender as SwitchCell;

            if (s != null && s.Text != null && GeneralUtil.IsFilledCollection(viewModel.LstODG))
            {
                foreach (OrdineDelGiorno item in viewModel.LstODG)
                {
                    if (s.Text.Equals(item.FullDescrizione))
                    {
                        if (OdgSelected == null)
                        {
                            OdgSelected = new HashSet<OrdineDelGiorno>();
                        }

                        if (s.On)
                        {
                            OdgSelected.Add(item);
                        }
                        else
                        {
                            OdgSelected.Remove(item);
                        }
                    }
                }

                (RefreshCommand as Command).ChangeCanExecute();
            }
        }





        private void MultipleSelection_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (viewModel.IsSelected) { Debug.WriteLine(viewModel.IsSelected); }
        }


        /// <summary>
        /// funzione che verifica se si possono caricare gli ODG
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CaricaODGCanExecute(object obj)
        {
            // True only when at least one order is selected.
            return OdgSelected != null && OdgSelected.Count > 0;
        }


        /// <summary>
        /// funzione che carica i dipendenti in base agli odg selezionati
        /// </summary>
        /// <param name="obj"></param>
        private async void CaricaODGExecute(object obj)
        {
            if (OdgSelected != null)
            {
                // Safe because CanExecute needs a non-empty set; this is the first order in the
                // set's enumeration order, which need not be the first one tapped.
                OrdineDelGiorno Odg = OdgSelected.ElementAt(0);
                ReqDettaglio = new HashSet<RichiestaCambioTurnoDett>();

                foreach (OrdineDelGiorno item in OdgSelected)
                {
                    RichiestaCambioTurnoDett req = new RichiestaCambioTurnoDett();

                    req.IdOrdineGiorno = item.IdOrdineGiorno;
                    req.IdDipendente = item.IdDipendente;

                    if (ReqDettaglio == null)
                    {
                        ReqDettaglio = new HashSet<RichiestaCambioTurnoDett>();
                    }

                    ReqDettaglio.Add(req);
                }

                // The candidate employees come from that first order's segment on the picked date.
                List<Dipendente> lstDipendenti = await new RestService().FindInfoDipendenti(Odg.IdSegmentoDip, dtPicker.Date);
                await Navigation.PushAsync(new DipendentiPicker(lstDipendenti, Richiedente, ReqDettaglio, OdgSelected, dtPicker.Date));
            }
        }
    }
}
