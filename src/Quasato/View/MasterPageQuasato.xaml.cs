/*
 * Master side menu of a master-detail shell: it greets the saved user, shows the active company,
 * and replaces the Detail page when a menu item is chosen or an NFC tag is read. On Android it
 * subscribes to NFC tag events. It takes the text of the tag's first NDEF record and opens a
 * TimbratureQuasato detail for it, if offline use is enabled or the device is connected.
 * OnAppearing reloads feature flags from saved settings, rebuilds the menu, and can refresh cached
 * data. Logout uploads stored punches, logs the event and resets the app to the login page.
 */
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.Properties;
using Poz1.NFCForms.Abstract;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using NdefLibrary.Ndef;
using System.Linq;
using DipendenteAppCross.DipendenteApp.Models;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using DipendenteAppCross.Core.ViewModels;
using DipendenteAppCross.View;
using DipendenteAppCross.Quasato.Models;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPageQuasato : BaseContent
    {
        /// <summary>
        /// Assigned only on Android; on other platforms it stays null and no tag events are
        /// received.
        /// </summary>
        readonly INfcForms device;
        /// <summary>
        /// Text of the most recently read tag, overwritten on every read.
        /// </summary>
        string Tagletto = null;
        List<MasterPageItem> lst = null;
        /// <summary>
        /// Set from the OPE2 flag in SetAbilitazioni and passed on to TimbratureQuasato.
        /// </summary>
        private bool FlAbilitaCambioTurnoAutomatico;

        /// <summary>
        /// Write-only: it only shows or hides the launch-screen label.
        /// </summary>
        public bool IsVisible
        {
            set
            {
                this.lblLaunchScreen.IsVisible = value;
            }
        }

        public void SetTextAzienda(string txt)
        {
            this.textAzienda.Text = txt;
        }

        /// <summary>
        /// Set from the OPE11 flag; when true, HandleNewTag navigates even without connectivity.
        /// </summary>
        private bool FlAbilitaOffline = false;

        /// <summary>
        /// Not reassigned in this class, so TimbratureQuasato always receives true.
        /// </summary>
        private bool FlAbilitaExtra = true;

        public MasterPageQuasato()
        {
            InitializeComponent();
            lblLogout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnLabelClicked()),
                NumberOfTapsRequired = 1
            });
            lblLaunchScreen.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OnLauncherScreen()),
                NumberOfTapsRequired = 1
            });

            if (Device.RuntimePlatform.Equals("Android"))
            {
                device = DependencyService.Get<INfcForms>();
                device.NewTag += HandleNewTag;
            }

            User user = UserPreferences.LoadUserInformation();
            // With no saved user the null-conditionals yield empty names, leaving the greeting
            // followed by two spaces.
            this.textTitolo.Text = Properties.Resources.LblCiao + " " + user?.Nome + " " + user?.Cognome;

            if (user != null && user.LstSoggetti != null)
            {
                // The loop does not break, so if several subjects are active the last one's
                // company name is shown.
                foreach (SoggettoAssociato s in user.LstSoggetti)
                {
                    if (s.FlAttivo)
                    {
                        this.textAzienda.Text = s.NomeAzienda;
                    }
                }
            }

            // Gives the menu list a non-null value until SetAbilitazioni replaces it in
            // OnAppearing.
            if (lst == null)
            {
                lst = new List<MasterPageItem>();
            }
        }

        /// <summary>
        /// async void event handler: any exception inside is caught and written to the local log
        /// database instead of propagating.
        /// </summary>
        private async void HandleNewTag(object sender, NfcFormsTag e)
        {
            try
            {

                Tagletto = ReadNDEFMEssage(e.NdefMessage);

                // An empty result (no message, no records or a null payload) shows the "no punch"
                // alert instead.
                if (!String.IsNullOrEmpty(Tagletto))
                {

                    ConfigurazioneApp app = UserPreferences.LoadConfigurazioneApp();

                    // A configured endpoint is required; a malformed one makes the Uri constructor
                    // throw, which the catch below logs.
                    if (app != null && GeneralUtil.isFilledString(app.EndPoint))
                    {
                        Uri myUri = new Uri(app.EndPoint);
                        string host = myUri.Host;

                        bool IsConnected = CrossConnectivity.Current.IsConnected;

                        // If offline use is disabled and there is no connection, nothing happens
                        // and no alert is shown.
                        if (FlAbilitaOffline || IsConnected)
                        {
                            List<OrdineDelGiorno> LstOdg = UserPreferences.LoadOdgsQuasato();

                            Boolean FlTrovato = false;

                            if (GeneralUtil.IsFilledList<OrdineDelGiorno>(LstOdg))
                            {
                                foreach (OrdineDelGiorno OdgTemp in LstOdg)
                                {
                                    if (OdgTemp.Riga == Tagletto)
                                    {
                                        FlTrovato = true;
                                        break;
                                    }
                                }
                            }

                            // If the main page is not a MasterDetailPage this is null and the
                            // Detail assignment throws, ending in the catch below.
                            MasterDetailPage masterDetPage = Application.Current.MainPage as MasterDetailPage;

                            TimbratureQuasato page = new TimbratureQuasato(Tagletto, FlAbilitaExtra, FlAbilitaCambioTurnoAutomatico);

                            masterDetPage.Detail = new NavigationPage(page);

                            // Closes the side menu so the new detail page is visible.
                            masterDetPage.IsPresented = false;
                        }
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleInfo, Properties.Resources.LblNoTimbratura, "OK");
                }

            }
            catch (Exception ex)
            {

                LogExeptionApp logExeption = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), ex.ToString());

                bool flInserito = DbHelper.InsertLogExeption(logExeption);
            }
        }

        /// <summary>
        /// Decodes an NDEF Text record: bit 7 of the status byte selects UTF-16 (big-endian) over
        /// UTF-8, and the low six bits give the language-code length that is skipped. Example:
        /// payload 02 'e' 'n' 'A' '1' gives UTF-8 with length 2, so 2 bytes are read from index 3,
        /// giving "A1". Only the first record is read.
        /// </summary>
        private string ReadNDEFMEssage(NdefMessage message)
        {
            String text = "";

            if (message != null && message.Count > 0)
            {
                // get bytes from the message object of the record that was read
                Byte[] payload = message.ElementAt(0).Payload;

                if (payload != null)
                {
                    // Get the Text Encoding
                    String textEncoding = ((payload[0] & 128) == 0) ? "UTF-8" : "UTF-16";

                    // Get the Language Code, e.g. "en"
                    int languageCodeLength = payload[0] & 0x3F;

                    // now you can get the text from the payload
                    text = (textEncoding == "UTF-8" ? Encoding.UTF8 : Encoding.BigEndianUnicode).GetString(payload, languageCodeLength + 1, payload.Length - languageCodeLength - 1);

                }
            }
            return text;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {


            // Today's date with the time set to midnight.
            DateTime oggi = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);

            // Runs on every selection event, including the null selection raised when the
            // selection is cleared at the end, because it comes before the item check.
            UserPreferences.SaveDataInizio(oggi);
            UserPreferences.SaveDataFine(oggi);


            var item = e.SelectedItem as MasterPageItem;

            // Disabled items return before the selection is cleared, so they stay highlighted.
            if (item == null || (item != null && !item.FlAbilitato))
                return;

            if (item.TargetType == null) return;

            var masterDetPage = Application.Current.MainPage as MasterDetailPage;
            // Activator needs a public parameterless constructor on the target type.
            var page = Activator.CreateInstance(item.TargetType) as Page;

            if (page is ContentPage)
            {

                try
                {

                    // Timbrature opens only when an endpoint is configured: when connected it
                    // opens the page, and when offline it opens TimbratureOffline instead. Without
                    // an endpoint the Detail is left as it was, but the menu still closes.
                    if (page is Timbrature)
                    {
                        ConfigurazioneApp app = UserPreferences.LoadConfigurazioneApp();

                        if (app != null && GeneralUtil.isFilledString(app.EndPoint))
                        {
                            Uri myUri = new Uri(app.EndPoint);
                            string host = myUri.Host;

                            bool IsConnected = CrossConnectivity.Current.IsConnected;

                            if (IsConnected)
                            {
                                masterDetPage.Detail = new NavigationPage(page);
                            }
                            else
                            {
                                masterDetPage.Detail = new NavigationPage(new TimbratureOffline());
                            }
                        }
                    }
                    else
                    {
                        masterDetPage.Detail = new NavigationPage(page);
                    }

                }
                catch (Exception e2)
                {
                    ErrorHelper.ManageError(e2);
                }

            }
            else
            {
                // Pages that are not ContentPages, such as a NavigationPage, are set directly
                // without another wrapper.
                masterDetPage.Detail = page;
            }

            masterDetPage.IsPresented = false;

            (sender as ListView).SelectedItem = null;



        }


        /// <summary>
        /// Clears the last-used product and replaces the whole app root with the launcher, so this
        /// shell is discarded.
        /// </summary>
        private void OnLauncherScreen()
        {
            UserPreferences.DeleteUltimoProdottoUsato();

            Application.Current.MainPage = new NavigationPage(new LauncherPage());
        }

        /// <summary>
        /// Order matters: punches are uploaded and the logout logged while session data is still
        /// stored, and the cache is cleared last.
        /// </summary>
        private async void OnLabelClicked()
        {
            //salvo le timbrature 
            List<TimbraturaDipendente> LstTimbrature = DbHelper.SelectTimbrature();

            if (GeneralUtil.IsFilledList<TimbraturaDipendente>(LstTimbrature))
            {
                RestService rest = new RestService(false);
                await rest.SaveTimbratureDipendente(LstTimbrature);
            }

            LogApp app = GeneralUtil.GetLogApp(UserPreferences.LoadUserSelected(), "LOGOUT");

            bool flInserito = DbHelper.InsertLogApp(app);

            ScaricaEventiLog();

            // Sets the loading text on the shared home view model.
            HomePageViewModel.Current.IsLoaded = "Scaricamento in corso...";
            //Close Master and Detail Page  
            Application.Current.MainPage = new NavigationPage(new LoginPage());

            CrossFirebasePushNotification.Current.UnregisterForPushNotifications();

            //svuota cache
            UserPreferences.SvuotaCache();
        }

        protected override void OnAppearing()
        {

            // Flags must be loaded first, because the offline check below reads them.
            SetAbilitazioni();

            if (this.FlAbilitaOffline)
            {
                //if offline

                if (!GeneralUtil.IsFilledList<OrdineDelGiorno>(UserPreferences.LoadOdgsQuasato()) ||
                    !GeneralUtil.IsFilledList<TipoAttivitaMobile>(UserPreferences.LoadTipoAttivita()))
                {
                    // Runs only when either cached list is empty. SetTipoQuasato is async void, so
                    // OnAppearing continues without waiting for its download.
                    SetOdgQuasato();
                    SetTipoQuasato();
                }
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Reads the cached order-of-day list and writes it back unchanged through SaveOdgsQuasato.
        /// </summary>
        private void SetOdgQuasato()
        {

            //SALVO SU CACHE SQLLITE
            List<OrdineDelGiorno> LstOdg = UserPreferences.LoadOdgsQuasato();
            UserPreferences.SaveOdgsQuasato(LstOdg);
        }

        /// <summary>
        /// Downloads activity types from the service and caches them; the caller cannot await or
        /// observe failures.
        /// </summary>
        private async void SetTipoQuasato()
        {
            RestService restService = new RestService(false);
            List<TipoAttivitaMobile> temp = await restService.FindAllAttivita();
            UserPreferences.SaveTipoAttivita(temp);
        }

        private void SetAbilitazioni()
        {

            WrapperConfigurazioneApp wrapperConf = UserPreferences.LoadSettings();

            if (wrapperConf != null && wrapperConf.LstFunzioni != null && wrapperConf.LstFunzioni.Count > 0)
            {
                // Codes are matched exactly. A later entry with the same code overrides an earlier
                // one, and flags with no matching entry keep their previous values.
                foreach (AbilitaFunzione af in wrapperConf.LstFunzioni)
                {
                    if (af.TipoAbilitazione.Codice.Equals(CacheConstants.OPE11))
                    {
                        this.FlAbilitaOffline = af.FlAbilitato;
                    }

                    if (af.TipoAbilitazione.Codice.Equals(CacheConstants.OPE2))
                    {
                        this.FlAbilitaCambioTurnoAutomatico = af.FlAbilitato;
                    }
                }
            }

            MasterPageItem item = new MasterPageItem()
            {
                Title = Properties.Resources.TitleHomePage,
                IconSource = "md-home",
                TargetType = typeof(HomePageQuasato),
                Visibile = true,
                Padding = new Thickness(0, 10, 0, 10),
                RowHeight = 45,
                FlAbilitato = true

            };
            // The menu is rebuilt on each appearance and holds only the home item.
            lst = new List<MasterPageItem> { item };

            listView.ItemsSource = lst;
        }
    }
}
