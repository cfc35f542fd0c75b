/*
 * Lets the user pick a substitute colleague for a shift-change request, choose that colleague's
 * OrdineDelGiorno entries for one date, and submit the request through RestService. The
 * constructor fills the picker with every employee except the one stored as selected in
 * preferences, and writes the requester's chosen entries into a label. Picking a colleague fetches
 * their entries into the view model and clears the selection. Toggling switch cells adds or
 * removes entries in OdgSelected, and the command is enabled only while that set is non-empty.
 * Executing the command copies the requester's details, adds one detail per selected entry, saves,
 * shows the server message and pops to root.
 */
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DipendenteAppCross.Core.ViewModels;
using DipendenteAppCross.Properties;
namespace DipendenteAppCross.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DipendentiPicker : BaseContent
    {
        public DipendenteAppCross.DipendenteApp.Models.Dipendente Richiedente;
        public DipendenteAppCross.DipendenteApp.Models.Dipendente Sostituto;
        /// <summary>
        /// Rebuilt on every execution of the command, while ReqDettaglioRichiedente keeps the
        /// constructor's set, so repeated attempts start from the same requester details instead of
        /// piling up earlier picks.
        /// </summary>
        private HashSet<RichiestaCambioTurnoDett> ReqDettaglio;
        private HashSet<RichiestaCambioTurnoDett> ReqDettaglioRichiedente;
        private DateTime DtODG;
        public DipendentiPicker(List<DipendenteAppCross.DipendenteApp.Models.Dipendente> lstDipendenti, DipendenteAppCross.DipendenteApp.Models.Dipendente Richiedente, HashSet<RichiestaCambioTurnoDett> ReqDettaglio, HashSet<OrdineDelGiorno> OdgSelectedRichiedente, DateTime DtSelected)
        {
            InitializeComponent();
            // Runs before any picker selection can happen, so flCaricaOdgByDtPaghe is already set
            // when FindOdg is called.
            SetAbilitazioni();
            string IdSelected = UserPreferences.LoadUserSelected();
            List<DipendenteAppCross.DipendenteApp.Models.Dipendente> res = new List<DipendenteAppCross.DipendenteApp.Models.Dipendente>();
            foreach (DipendenteAppCross.DipendenteApp.Models.Dipendente dip in lstDipendenti)
            {
                // If preferences hold "5", the employee whose Id is "5" is left out, so users
                // cannot pick themselves.
                if (dip.Id != IdSelected)
                {
                    res.Add(dip);
                }
            }
            DipendentePicker.ItemsSource = res;
            this.Richiedente = Richiedente;
            this.ReqDettaglio = ReqDettaglio;
            // Both fields start as the same set; RichiestaExecute adds only to a copy, so the
            // caller's set is never modified there.
            ReqDettaglioRichiedente = ReqDettaglio;
            DtODG = DtSelected;
            // CanExecute is re-evaluated only when ChangeCanExecute is called, which both
            // selection handlers do.
            RichiestaCommand = new Command(RichiestaExecute, RichiestaCanExecute);
            procedi.Command = RichiestaCommand;
            if(OdgSelectedRichiedente != null)
            {
                foreach(OrdineDelGiorno odg in OdgSelectedRichiedente)
                {
                    // Appends each description on its own line after any text the label already
                    // holds.
                    odgSelezionati.Text = odgSelezionati.Text + odg.FullDescrizione + "\n";
                }
            }
        }
       public ICommand RichiestaCommand{ get; set; }
       private HashSet<OrdineDelGiorno> OdgSelected =new HashSet<OrdineDelGiorno>();
        public bool flCaricaOdgByDtPaghe = false;
        /// <summary>
        /// Every function is scanned, so if OPE21 appears more than once the last match wins; with
        /// null settings or an empty list the flag stays false.
        /// </summary>
        private void SetAbilitazioni()
        {
            WrapperConfigurazioneApp settings = UserPreferences.LoadSettings();
            if (settings != null)
            {
                if (settings.LstFunzioni != null && settings.LstFunzioni.Count > 0)
                {
                    foreach (AbilitaFunzione f in settings.LstFunzioni)
                    {
                        if (f.TipoAbilitazione.Codice.Equals(CacheConstants.OPE21))
                        {
                            flCaricaOdgByDtPaghe = f.FlAbilitato;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Unlike RichiestaExecute, this sends ReqDettaglio as it stands, without adding the
        /// selected substitute entries.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
           
            if (Sostituto != null)
            {
                string IdRichiedente = UserPreferences.LoadUserSelected();
               
                RichiestaCambioTurno req = new RichiestaCambioTurno();
                req.Dettagli = ReqDettaglio;
                req.IdDipendenteRichiedente = Richiedente.Id;
                req.IdDipendenteSostituto = Sostituto.Id;
                // Each date is today at midnight, built from DateTime.Now's year, month and day.
                req.DataRichiedente = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                req.DataSostituto = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                req.DataInserimento = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                req.DataModifica = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                try
                {
                    DipendenteAppCross.Core.Services.RestService restService = new DipendenteAppCross.Core.Services.RestService(false);
                    GeneralResult result = await restService.SaveRichiestaCambioTurno(req);
                    // A null result shows nothing and leaves the page open; exceptions go to
                    // ErrorHelper instead.
                    if (result != null)
                    {
                        await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleInfo, result.Message, "OK");
                        await Navigation.PopToRootAsync();
                    }

                }
                catch (Exception ex)
                {
                    ErrorHelper.ManageError(ex);
                }
            }

        }

        private async void DipendentePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
        
            var selectedItem = DipendentePicker.SelectedItem as DipendenteAppCross.DipendenteApp.Models.Dipendente;
            Sostituto = selectedItem;
            DipendenteAppCross.Core.Services.RestService restService = new DipendenteAppCross.Core.Services.RestService(false);
            // Start and end are both DtODG.Date, so only that one day is queried.
            List<OrdineDelGiorno> LstOdg = await restService.FindOdg(selectedItem.Id, DtODG.Date,DtODG.Date, null, true, flCaricaOdgByDtPaghe, null,true);
            // Cleared after the fetch so entries chosen for a previous colleague cannot reach the
            // request; ChangeCanExecute then disables the command.
            OdgSelected.Clear();
            (RichiestaCommand as Command).ChangeCanExecute();
            multipleSelection.IsVisible = true;
            // A null list from the service becomes an empty collection so the list stays bindable.
            viewModel.LstODG = new ObservableCollection<OrdineDelGiorno>(LstOdg ?? new List<OrdineDelGiorno>());

        }

        private void SwitchCell_Tapped(object sender, ToggledEventArgs e)
        {
            SwitchCell swichCell = sender as SwitchCell;

            foreach(OrdineDelGiorno ordg in viewModel.LstODG)
            {
                // Matching is by FullDescrizione text, so every entry sharing the toggled cell's
                // description is added or removed together.
                if (swichCell.Text.Equals(ordg.FullDescrizione))
                {
                    if(OdgSelected == null)
                    {
                        OdgSelected = new HashSet<OrdineDelGiorno>();
                    }
                    if (swichCell.On)
                    {
                        OdgSelected.Add(ordg);
                    }
                    else
                    {
                        OdgSelected.Remove(ordg);
                    }
                }
            }
            (RichiestaCommand as Command).ChangeCanExecute();
        
        }
        private bool RichiestaCanExecute(object obj)
        {
            return OdgSelected != null && OdgSelected.Count > 0;
        }

        private async void RichiestaExecute(object obj)
        {
            // Copying means the original requester set is not modified, and a null source falls
            // back to lazy creation below.
            ReqDettaglio = ReqDettaglioRichiedente != null ? new HashSet<RichiestaCambioTurnoDett>(ReqDettaglioRichiedente) : null;
            if(OdgSelected != null)
            {
                foreach(OrdineDelGiorno ordg in OdgSelected)
                {
                    RichiestaCambioTurnoDett req = new RichiestaCambioTurnoDett();
                    // Each detail carries the entry's own IdDipendente, so substitute entries are
                    // tied to the substitute.
                    req.IdOrdineGiorno = ordg.IdOrdineGiorno;
                    req.IdDipendente = ordg.IdDipendente;
                    if(ReqDettaglio == null)
                    {
                        ReqDettaglio = new HashSet<RichiestaCambioTurnoDett>();
                    }
                    ReqDettaglio.Add(req);
                }
            }
            if (Sostituto != null)
            {
                // Computed once so all four dates are identical even if the clock passes midnight
                // while they are set.
                DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day); 
                string IdRichiedente = UserPreferences.LoadUserSelected();

                RichiestaCambioTurno req = new RichiestaCambioTurno();
                req.Dettagli = ReqDettaglio;
                req.IdDipendenteRichiedente = Richiedente.Id;
                req.IdDipendenteSostituto = Sostituto.Id;
                req.DataRichiedente = dt;
                req.DataSostituto = dt;
                req.DataInserimento = dt;
                req.DataModifica = dt;
                try
                {
                    DipendenteAppCross.Core.Services.RestService restService = new DipendenteAppCross.Core.Services.RestService(false);
                    GeneralResult result = await restService.SaveRichiestaCambioTurno(req);
                    if (result != null)
                    {
                        await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleInfo, result.Message, "OK");
                        // Returns to the navigation root only after the user dismisses the alert.
                        await Navigation.PopToRootAsync();
                    }

                }
                catch (Exception ex)
                {
                    ErrorHelper.ManageError(ex);
                }
            }
        }
    }
}
