/*
 * Code-behind for a page that shows an OrdineDelGiorno and can start it. Starting stores a local
 * entry timbratura tied to the Odg, with a GPS fix when settings ask for one. On success it
 * records the start time, updates the Odg in the list kept by UserPreferences and closes the page.
 * The extra-activity button opens AddAttivitaExtra with a new AttivitaOdgMobile built from the
 * Odg.
 */
using System;
using System.Linq;
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Interface;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.Quasato.Models;
using DipendenteAppCross.Quasato.ViewModels;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioQuasato : BaseContent
    {
        public OrdineDelGiorno Odg { get; set; }

        /// <summary>
        /// The Odg itself is the BindingContext, so the XAML binds straight to its properties;
        /// FlInizia only decides whether the start section is visible.
        /// </summary>
        public DettaglioQuasato(OrdineDelGiorno Odg, bool FlInizia)
        {
            InitializeComponent();
            this.Odg = Odg;
            BindingContext = Odg;
            stackInizia.IsVisible = FlInizia;
        }

        async void BtnInizia_Clicked(object sender, EventArgs e)
        {
            //Salvataggio locale della timbratura di entrata sull'odg con causale 000
            TimbraturaDipendente Timbratura = new TimbraturaDipendente();
            Timbratura.Id = GeneralUtil.generate();
            Timbratura.OrarioTimbratura = GeneralUtil.GetDateToday();
            Timbratura.IdDipendente = UserPreferences.LoadUserSelected();
            Timbratura.NumBadge = UserPreferences.LoadNumBadgeSelected();
            Timbratura.NumServizio = Odg.Riga;
            Timbratura.CausaleTimbratura = "000";
            Timbratura.IdOdgAssociato = Odg.IdOrdineGiorno;
            User user = UserPreferences.LoadUserInformation();
            if (user != null)
            {
                Timbratura.UtenteDispositivo = user.Nome + " " + user.Cognome;
            }

            var appConfigurazioni = UserPreferences.LoadSettings();
            // The position is acquired only if settings hold an enabled function with code
            // CacheConstants.OPE17; the loop does not break, so each such enabled entry triggers
            // its own acquisition.
            if (appConfigurazioni != null && appConfigurazioni.LstFunzioni != null &&
                appConfigurazioni.LstFunzioni.Count > 0)
                foreach (var item in appConfigurazioni.LstFunzioni)
                    //Controllo se acquisire automaticamente la posizione del gps
                    if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE17) && item.FlAbilitato)
                    {
                        try
                        {
                            stackAcquisizioneGPSDettQUASATO.IsVisible = true;
                            var locator = CrossGeolocator.Current;
                            // Plugin.Geolocator takes this accuracy in metres; the call below
                            // waits at most 3000 ms, passes no cancellation token and asks for
                            // heading too.
                            locator.DesiredAccuracy = 50;
                            var position =
                                await locator.GetPositionAsync(TimeSpan.FromMilliseconds(3000), null, true);
                            if (position != null)
                            {
                                // ToString follows the current culture, which may write a decimal
                                // comma; the replace turns "45,46" into "45.46".
                                Timbratura.Latitudine = position.Latitude.ToString().Replace(',', '.');
                                Timbratura.Longitudine = position.Longitude.ToString().Replace(',', '.');
                            }
                        }
                        catch (Exception exception)
                        {
                            // A failed or timed-out fix only shows an alert, and the timbratura is
                            // still saved without coordinates.
                            await DisplayAlert(Properties.Resources.AlertTitleAttenzione,
                                Properties.Resources.AlertErrorAcquisizioneGps, "OK");
                        }
                        finally
                        {
                            stackAcquisizioneGPSDettQUASATO.IsVisible = false;
                        }
                    }

            Timbratura.FlagEntrata = true;
            var serialDevice = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            Timbratura.CodLettoreBadge = serialDevice;
            Timbratura.CodiceImei = serialDevice;
            DbHelper.CreateTableTimbrature();
            var flInserito = false;
            try
            {
                flInserito = DbHelper.InsertTimbrature(Timbratura);
            }
            catch (Exception ex)
            {
                // An exception from the insert ends the handler here, with no alert and no
                // preference changes, and the page stays open.
                ErrorHelper.ManageError(ex);
                return;
            }

            if (flInserito)
            {
                //inizio servizio letto dalla timbratura di uscita
                UserPreferences.SaveDataInizioServizio(Timbratura.OrarioTimbratura);
                Odg.CountTimbraturaEntrata = 1;
                var listaOdg = UserPreferences.LoadOdgsQuasato();
                if (GeneralUtil.IsFilledList(listaOdg))
                {
                    // Walks back from the end and removes only the first entry with the same
                    // IdOrdineGiorno, then appends this Odg, so [A, B, C] with B's id becomes [A,
                    // C, Odg]. If GeneralUtil.IsFilledList rejects the list, nothing is saved.
                    for (var index = listaOdg.Count - 1; index >= 0; index--)
                        if (Odg.IdOrdineGiorno == listaOdg.ElementAt(index).IdOrdineGiorno)
                        {
                            listaOdg.RemoveAt(index);
                            break;
                        }

                    listaOdg.Add(Odg);
                    UserPreferences.SaveOdgsQuasato(listaOdg);
                }

                await DisplayAlert(Properties.Resources.AlertTitleInfo, Properties.Resources.AlertODGAvviato, "OK");
                // Runs only after the alert is dismissed.
                Navigation.RemovePage(this);
            }
            else
            {
                await DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertTimbratureNotSaved, "OK");
            }
        }

        async void BtnAttivitaExtra_Clicked(object sender, EventArgs e)
        {
            //copia del servizio e del nodo dell'odg con i tipi di attivita
            AttivitaOdgMobile AttivitaCopia = new AttivitaOdgMobile();
            // Only the service and the node are copied; the type list is awaited before the page
            // is pushed.
            AttivitaCopia.IdServizio = Odg.IdServizio;
            AttivitaCopia.IdNodoAssociato = Odg.IdNodoAssociato;
            AttivitaCopia.LstTipoAttivita = await AttivitaMobileViewModel.LoadTipoAttivita();
            await Navigation.PushAsync(new AddAttivitaExtra(AttivitaCopia));
        }
    }
}
