/*
 * Drives an editable detail page for one order of the day (OrdineDelGiorno), where the user marks
 * its activities as done, adds extra activities and closes the service with an exit clock record.
 * The constructor passes the order to the page's view model, refreshes it and applies feature
 * switches from the saved settings. Toggles change each activity's IsAttSelected and FlEseguito.
 * Saving an extra activity or finishing both write the order back into the locally stored list of
 * orders, replacing the entry with the same IdOrdineGiorno. Finishing also builds a
 * TimbraturaDipendente, can attach a GPS fix, inserts it into the local database and closes the
 * page only if the insert succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DipendenteAppCross.CleanApp.Models;
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Interface;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteAppCross.Quasato.Models;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MasterDetailPage = Xamarin.Forms.MasterDetailPage;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioQuasatoEditabile : BaseContent
    {
        /// <summary>
        /// Backing field for Odg; it holds the order this page edits and is re-saved into the
        /// stored order list.
        /// </summary>
        private OrdineDelGiorno odg;

        /// <summary>
        /// Set by setAbilitazioni from the OPE2 switch; when false, the constructor relabels the
        /// finish button.
        /// </summary>
        public bool FlCambioTurnoAutomatico;
        public AttivitaOdgMobile AttivitaCopia { get; set; }

        private List<AttivitaOdgMobile> LstAttivitaPunti;

        /// <summary>
        /// Collects the activities that go into the exit record; BtFine_Clicked clears it at the
        /// start of each run, so entries never carry over between clicks.
        /// </summary>
        private HashSet<AttivitaOdgMobile> AttivitaSelected =
            new HashSet<AttivitaOdgMobile>();

        public OrdineDelGiorno Odg
        {
            get => odg;
            set => odg = value;
        }

        public DettaglioQuasatoEditabile(OrdineDelGiorno Odg)
        {
            // The order is handed to the view model before its refresh command runs.
            // setAbilitazioni must run before the FlCambioTurnoAutomatico check on the last line,
            // because that is where the flag gets set.
            InitializeComponent();
            this.Odg = Odg;
            viewAttivitaModel.Odg = Odg;
            viewAttivitaModel.RefreshCommand.Execute(null);
            switchAll.Toggled += SwitchAll_Toggled;
            setAbilitazioni();
            if (!FlCambioTurnoAutomatico) btFine.Text = "Esci";
        }

        protected override void OnAppearing()
        {
            // Only for the CLEANAPP product, and only when the page has activities and a cached
            // facility list exists, aligns the displayed activities with the cached ones by Id.
            base.OnAppearing();
            var lstFacilityCache = UserPreferences.LoadListaAttivita();
            if (UserPreferences.LoadUltimoProdottoUsato() != null &&
                UserPreferences.LoadUltimoProdottoUsato().Equals(CacheConstants.CLEANAPP))
                if (viewAttivitaModel.LstAttivita != null && viewAttivitaModel.LstAttivita.Count > 0 &&
                    lstFacilityCache != null)
                    foreach (var item in lstFacilityCache)
                    foreach (var o in item.LstAttivita)
                    {
                        // The mail report field appears if any cached activity enables app
                        // reports; nothing here hides it again.
                        if (o.FlAbilitaReportApp) mailReport.IsVisible = true;
                        foreach (var aos in viewAttivitaModel.LstAttivita)
                            if (aos.Id.Equals(o.Id))
                            {
                                // A cached activity that already has an end time counts as done.
                                // Example: a cached activity with TimeFine set makes the displayed
                                // activity with the same Id both selected and done. One with no
                                // TimeFine clears both flags.
                                if (o.TimeFine.HasValue)
                                {
                                    aos.IsAttSelected = true;
                                    aos.FlEseguito = true;
                                }
                                else
                                {
                                    aos.IsAttSelected = false;
                                    aos.FlEseguito = false;
                                }
                            }
                    }
        }

        async void SaveExtra_Clicked(object sender, EventArgs e)
        {
            if (tipoAttivitaPicker.SelectedItem != null)
            {
                // Today's date with the time part at midnight, used as both start and end date of
                // the extra activity.
                var now = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day);
                //Insert manuale attivita di servizio
                AttivitaOdgMobile AttivitaExtra = new AttivitaOdgMobile();
                AttivitaExtra.IdDipendente = UserPreferences.LoadUserSelected();
                AttivitaExtra.DataBegin = now;
                AttivitaExtra.DataEnd = now;
                AttivitaExtra.IdServizio = Odg.IdServizio;
                // The picker's selected TipoAttivitaMobile supplies the type Id, description and
                // code of the new activity.
                AttivitaExtra.IdTipoAttivita = ((TipoAttivitaMobile) tipoAttivitaPicker.SelectedItem).Id;
                AttivitaExtra.Descrizione = ((TipoAttivitaMobile) tipoAttivitaPicker.SelectedItem).Descrizione;
                AttivitaExtra.IdNodoAssociato = Odg.IdNodoAssociato;
                AttivitaExtra.Codice = ((TipoAttivitaMobile) tipoAttivitaPicker.SelectedItem).Codice;

                try
                {
                    if (Odg.LstAttivita == null)
                        Odg.LstAttivita = new ObservableCollection<AttivitaOdgMobile>();

                    Odg.LstAttivita.Add(AttivitaExtra);
                    // A missing stored list becomes an empty one, so the order is still saved on
                    // the first insert.
                    var lst = UserPreferences.LoadOdgsQuasato() ?? new List<OrdineDelGiorno>();
                    if (GeneralUtil.IsFilledList(lst))
                        for (int i = lst.Count - 1; i >= 0; i--)
                            if (Odg.IdOrdineGiorno == lst.ElementAt(i).IdOrdineGiorno)
                            {
                                lst.RemoveAt(i);
                                break;
                            }

                    lst.Add(Odg);
                    UserPreferences.SaveOdgsQuasato(lst);
                    GeneralResult result = new GeneralResult();
                    result.Message = "Attività extra salvata";
                    // The callback runs only after the user dismisses the alert, so the list
                    // refreshes once the new activity is stored.
                    if (result != null)
                        await ShowAlertAndRun(result.Message,
                            Properties.Resources.AlertRichiestaCompletata, "Ok", () =>
                            {
                                viewAttivitaModel.RefreshCommand.Execute(null);
                            });
                }
                catch (Exception ex)
                {
                    ErrorHelper.ManageError(ex);
                }
            }
            else
            {
                // Without a selected activity type nothing is created and only a warning is shown.
                await DisplayAlert(Properties.Resources.AlertTitleAttenzione,
                    Properties.Resources.AlertSelezAttivita, "OK");
            }
        }

        private void SwitchAll_Toggled(object sender, ToggledEventArgs e)
        {
            // Selection follows the switch for every activity. FlEseguito changes only for
            // activities without an end time, so already finished activities keep their done
            // state.
            if (sender is Switch switchSelect)
                if (viewAttivitaModel.LstAttivita != null && viewAttivitaModel.LstAttivita.Count > 0)
                    foreach (var o in viewAttivitaModel.LstAttivita)
                        try
                        {
                            o.IsAttSelected = switchSelect.IsToggled;
                            if (!o.TimeFine.HasValue) o.FlEseguito = switchSelect.IsToggled;
                        }
                        catch (Exception ea)
                        {
                            ErrorHelper.ManageError(ea);
                        }
        }

        private void SwichCell_OnChanged(object sender, ToggledEventArgs e)
        {
            // The cell's BindingContext is the activity it shows; the loop finds it in the list by
            // Equals.
            var bindingContext = ((SwitchCell) sender).BindingContext as AttivitaOdgMobile;
            foreach (var aos in viewAttivitaModel.LstAttivita)
                if (aos.Equals(bindingContext))
                    try
                    {
                        aos.IsAttSelected = e.Value;
                        // Same rule as the select-all switch: the done flag is left alone once an
                        // end time exists.
                        if (!aos.TimeFine.HasValue) aos.FlEseguito = e.Value;
                    }
                    catch (Exception ea)
                    {
                        ErrorHelper.ManageError(ea);
                    }
        }

        async void BtFine_Clicked(object sender, EventArgs e)
        {
            IDeviceInterface device = DependencyService.Get<IDeviceInterface>();
            //Salvataggio locale di una timbratura con causale 000
            TimbraturaDipendente Timbratura = new TimbraturaDipendente();
            // Causale "000" and FlagEntrata = false set later mark this record as an exit clocking
            // tied to this order through IdOdgAssociato and Riga.
            Timbratura.Id = GeneralUtil.generate();
            Timbratura.OrarioTimbratura = GeneralUtil.GetDateToday();
            Timbratura.IdDipendente = UserPreferences.LoadUserSelected();
            Timbratura.NumBadge = UserPreferences.LoadNumBadgeSelected();
            Timbratura.NumServizio = Odg.Riga;
            Timbratura.CausaleTimbratura = "000";
            Timbratura.NotaOdg = noteOdg.Text;
            Timbratura.IdOdgAssociato = Odg.IdOrdineGiorno;
            if (mailReport.Text != null && mailReport.Text.Length > 0)
                Timbratura.MailDestinazioneRapporto = mailReport.Text;
            Timbratura.UtenteDispositivo = UserPreferences.LoadUserInformation().Nome + " " +
                                           UserPreferences.LoadUserInformation().Cognome;

            // The loading flag stays on until the insert outcome is known; both branches at the
            // end turn it off.
            viewAttivitaModel.IsLoading = true;
            if (viewAttivitaModel.LstAttivita != null && viewAttivitaModel.LstAttivita.Count > 0)
            {
                AttivitaSelected.Clear();
                foreach (var item in viewAttivitaModel.LstAttivita)
                    if (item.IsAttSelected || item.FlEseguito)
                    {
                        item.FlEseguito = item.IsAttSelected;
                        // A new end time takes the current date from GeneralUtil. An existing one
                        // is converted to UTC.
                        if (!item.TimeFine.HasValue)
                            item.TimeFine = GeneralUtil.GetDateToday();
                        else
                        {
                            var UpdatedTime = item.TimeFine ?? DateTime.Now;
                            item.TimeFine = UpdatedTime.ToUniversalTime();
                        }

                        // Every included activity gets the service start date saved in preferences
                        // as its start time.
                        item.TimeInizio = UserPreferences.LoadDataInizioServizio();
                        AttivitaSelected.Add(item);
                    }
                    else
                    {
                        // Activities that are neither selected nor done lose both times, so stale
                        // times are not saved.
                        item.FlEseguito = item.IsAttSelected;
                        item.TimeFine = null;
                        item.TimeInizio = null;
                    }

                Odg.LstAttivita = viewAttivitaModel.LstAttivita; //aggiorno Odg con lista input
                var lst = UserPreferences.LoadOdgsQuasato();
                // Unlike the extra-activity save, the order is written back only when a non-empty
                // stored list already exists.
                if (GeneralUtil.IsFilledList(lst))
                {
                    for (int i = lst.Count - 1; i >= 0; i--)
                        if (Odg.IdOrdineGiorno == lst.ElementAt(i).IdOrdineGiorno)
                        {
                            lst.RemoveAt(i);
                            break;
                        }

                    lst.Add(Odg);
                    UserPreferences.SaveOdgsQuasato(lst);
                }

                //aggiorno stato attività PUNTI-SERVIZI SALVATI
                if (GeneralUtil.IsFilledList(AttivitaSelected.ToList()))
                {
                    var LstFacility = UserPreferences.LoadListaAttivita();
                    var LstAttivitaPunti = new List<AttivitaOdgMobile>();
                    if (GeneralUtil.IsFilledList(LstFacility))
                        foreach (var item in LstFacility)
                        {
                            // Copies each displayed activity's done flag onto the cached facility
                            // activity with the same Id.
                            foreach (var a in item.LstAttivita)
                            foreach (var itemAtt in viewAttivitaModel.LstAttivita)
                                if (a.Id.Equals(itemAtt.Id))
                                    a.FlEseguito = itemAtt.FlEseguito;

                            if (GeneralUtil.IsFilledCollection(item.LstAttivita))
                                LstAttivitaPunti.AddRange(item.LstAttivita);
                        }

                    // Only the included activities are serialized to JSON for the record.
                    Timbratura.LstAttivitaDaSalvare = JsonHelper.ToJson(AttivitaSelected.ToList());
                }
            }

            var appConfigurazioni = UserPreferences.LoadSettings();
            if (appConfigurazioni != null && appConfigurazioni.LstFunzioni != null &&
                appConfigurazioni.LstFunzioni.Count > 0)
                foreach (var item in appConfigurazioni.LstFunzioni)
                    //Controllo se acquisire automaticamente la posizione del gps
                    if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE17))
                        if (item.FlAbilitato)
                        {
                            try
                            {
                                // The acquisition panel is shown while a fix is requested: 50
                                // meters desired accuracy, a three second timeout. The finally
                                // block hides it in every case.
                                stackAcquisizioneGPSDettQUASATOEdit.IsVisible = true;
                                var locator = CrossGeolocator.Current;
                                locator.DesiredAccuracy = 50;
                                var position =
                                    await locator.GetPositionAsync(TimeSpan.FromMilliseconds(3000), null, true);
                                if (position != null)
                                {
                                    // Replacing commas makes coordinates formatted under a
                                    // comma-decimal culture use a dot. Example: 45,4642 becomes
                                    // 45.4642.
                                    Timbratura.Latitudine =
                                        position.Latitude.ToString().Replace(',', '.');
                                    Timbratura.Longitudine =
                                        position.Longitude.ToString().Replace(',', '.');
                                }
                            }
                            catch (Exception exception)
                            {
                                // If the fix fails, the user is warned and the record is still
                                // saved, just without coordinates.
                                await DisplayAlert(Properties.Resources.AlertTitleAttenzione,
                                    Properties.Resources.AlertErrorAcquisizioneGps, "OK");
                                stackAcquisizioneGPSDettQUASATOEdit.IsVisible = false;
                            }
                            finally
                            {
                                stackAcquisizioneGPSDettQUASATOEdit.IsVisible = false;
                            }
                        }

            Timbratura.FlagEntrata = false;
            // The same device identifier fills both the badge reader code and the IMEI field.
            var serialDevice = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            Timbratura.CodLettoreBadge = serialDevice;
            Timbratura.CodiceImei = serialDevice;
            // The table is created before the insert. An exception from the insert is handed to
            // ErrorHelper and leaves flInserito false.
            DbHelper.CreateTableTimbrature();
            var flInserito = false;
            try
            {
                flInserito = DbHelper.InsertTimbrature(Timbratura);
            }
            catch (Exception ex)
            {
                ErrorHelper.ManageError(ex);
            }
            var resultCount = DbHelper.SelectTimbrature();

            if (flInserito)
            {
                // After a successful insert the order is marked as having its exit record and
                // saved again, using the same backward replace-then-append pattern.
                Odg.CountTimbraturaUscita = 1;
                var listaOdg = UserPreferences.LoadOdgsQuasato();
                if (GeneralUtil.IsFilledList(listaOdg))
                {
                    for (var index = listaOdg.Count - 1; index >= 0; index--)
                        if (Odg.IdOrdineGiorno == listaOdg.ElementAt(index).IdOrdineGiorno)
                        {
                            listaOdg.RemoveAt(index);
                            break;
                        }

                    listaOdg.Add(Odg
                    );
                    UserPreferences.SaveOdgsQuasato(listaOdg);
                }

                await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleInfo,
                    Properties.Resources.LblExit, "OK");

                viewAttivitaModel.IsLoading = false;
                // The cached facility activity list is deleted and the page removed only on
                // success. On failure the page stays open so the user can try again.
                UserPreferences.DeleteListaAttivita();
                Navigation.RemovePage(this);
            }
            else
            {
                viewAttivitaModel.IsLoading = false;
            }
        }

        void BtAnnulla_Clicked(object sender, EventArgs e)
        {
            // Assumes the main page is a MasterDetailPage; the cast throws otherwise.
            MasterDetailPage masterDetailPage = (MasterDetailPage) Application.Current.MainPage;
            if (UserPreferences.LoadUltimoProdottoUsato() != null)
            {
                // For PAIAPP the detail becomes the Quasato home page, for DIPAPP the general home
                // page. Any other product keeps the current detail, and the page is removed either
                // way.
                if (UserPreferences.LoadUltimoProdottoUsato().Equals(CacheConstants.PAIAPP))
                    masterDetailPage.Detail = new NavigationPage(new HomePageQuasato());
                else if (UserPreferences.LoadUltimoProdottoUsato().Equals(CacheConstants.DIPAPP))
                    masterDetailPage.Detail = new NavigationPage(new HomePage());
            }

            Navigation.RemovePage(this);
        }

        void setAbilitazioni()
        {
            var appConfigurazioni = UserPreferences.LoadSettings();
            // Each configured function is checked by code. If a code appears more than once, the
            // last entry wins.
            if (appConfigurazioni != null && appConfigurazioni.LstFunzioni != null &&
                appConfigurazioni.LstFunzioni.Count > 0)
                foreach (var item in appConfigurazioni.LstFunzioni)
                {
                    //ABILITO MULTISELECT
                    if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE3))
                    {
                        // OPE3 shows or hides the multiple selection, extra activity and
                        // select-all sections together.
                        multipleSelection.IsVisible = item.FlAbilitato;
                        stackExtra.IsVisible = item.FlAbilitato;
                        stackSelect.IsVisible = item.FlAbilitato;
                    }

                    //ABILITO CAMBIO TURNO AUTOMATICO
                    if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE2))
                        FlCambioTurnoAutomatico = item.FlAbilitato;
                }
        }

        /// <summary>
        /// Waits for the alert to be dismissed before running the callback; a null callback is
        /// skipped.
        /// </summary>
        async Task ShowAlertAndRun(string message, string title, string buttonText, Action afterHideCallback)
        {
            await DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }
    }
}
