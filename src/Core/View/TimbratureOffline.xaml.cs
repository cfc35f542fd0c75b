/*
 * Records an offline clock-in or clock-out for the selected employee in the local database through
 * DbHelper. Each button handler builds a TimbraturaDipendente from the saved user preferences,
 * this page's NumeroServizio, the device identifier and the reason entry. When the OPE17 function
 * is enabled in the saved settings, it first tries to add GPS coordinates. On a successful insert
 * it confirms, pushes a home page and removes itself from the navigation stack.
 */
using DipendenteAppCross.Core.Interface;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteAppCross.Quasato.View;
using DipendenteAppCross.Properties;
using Plugin.Geolocator;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimbratureOffline : BaseContent
    {
        /// <summary>
        /// Copied into the NumServizio of every record this page creates; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        public String NumeroServizio { get; set; }

        public TimbratureOffline()
        {
            InitializeComponent();
        }

        public TimbratureOffline(String NumeroServizio)
        {
            InitializeComponent();
            this.NumeroServizio = NumeroServizio;
        }

        /// <summary>
        /// Saves an entry record with FlagEntrata set to true and then returns to HomePage.
        /// </summary>
        private async void BtnEntra_Clicked(object sender, EventArgs e)
        {
            IDeviceInterface device = DependencyService.Get<IDeviceInterface>();


            TimbraturaDipendente Timbratura = new TimbraturaDipendente();

            Timbratura.Id = GeneralUtil.generate();

            Timbratura.OrarioTimbratura = GeneralUtil.GetDateToday();
            Timbratura.IdDipendente = UserPreferences.LoadUserSelected();
            Timbratura.NumBadge = UserPreferences.LoadNumBadgeSelected();
            Timbratura.NumServizio = this.NumeroServizio;

            WrapperConfigurazioneApp app = UserPreferences.LoadSettings();
            // Coordinates are attempted once for each OPE17 function that is enabled; with no
            // settings or no functions, Latitudine and Longitudine keep their default values and
            // the record is still saved.
            if (app != null && app.LstFunzioni != null && app.LstFunzioni.Count > 0)
            {
                foreach (var item in app.LstFunzioni)
                {
                    if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE17))
                    {
                        if (item.FlAbilitato)
                        {
                            try
                            {
                                stackAcquisizioneGPSOffline.IsVisible = true;

                                var locator = CrossGeolocator.Current;
                                // Accuracy is in metres for the Geolocator plugin, and the request
                                // below waits up to three seconds.
                                locator.DesiredAccuracy = 50;

                                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(3), null, true);
                                // A null position only triggers a warning; the null-conditional
                                // assignments below then store null coordinates and the save goes
                                // on.
                                if (position == null)
                                    await DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertErrorAcquisizioneGps, "OK");

                                // Swaps a comma decimal separator for a dot so the stored text
                                // keeps one format in every culture, for example 45,4642 becomes
                                // 45.4642.
                                Timbratura.Latitudine = position?.Latitude.ToString().Replace(',', '.');
                                Timbratura.Longitudine = position?.Longitude.ToString().Replace(',', '.');
                            }catch(Exception ex)
                            {
                                // A failed acquisition is reported, but the clocking is not
                                // cancelled and is saved without coordinates.
                                await DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertErrorAcquisizioneGps, "OK");
                                stackAcquisizioneGPSOffline.IsVisible = false;
                            }finally
                            {
                                // Hides the acquisition panel on every path, whether the position
                                // arrived, was null or threw.
                                stackAcquisizioneGPSOffline.IsVisible = false;
                            }                           
                        }
                    }

                }
            }


            // An empty or null reason is stored as the code "000".
            if (string.IsNullOrEmpty(entryCausaleTimbratura.Text))
                Timbratura.CausaleTimbratura = "000";
            else
                Timbratura.CausaleTimbratura = entryCausaleTimbratura.Text;

            Timbratura.FlagEntrata = true;
            // The badge reader code and the IMEI field both receive the same device identifier.
            Timbratura.CodLettoreBadge = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            Timbratura.CodiceImei = DependencyService.Get<IDeviceInterface>().GetIdentifier();

            // Called before every insert so that the insert has a table to write to, even on the
            // first offline clocking.
            DbHelper.CreateTableTimbrature();

            bool flInserito = DbHelper.InsertTimbrature(Timbratura);

            // When the insert fails, nothing is shown and the user stays on this page.
            if (flInserito)
            {
                await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleInfo, Properties.Resources.LblEnter, "OK");
                await Navigation.PushAsync(new HomePage());
                // Removed after the push so that going back from the home page does not return
                // here.
                Navigation.RemovePage(this);
            }

        }

        /// <summary>
        /// Saves an exit record the same way as the entry handler, with FlagEntrata set to false
        /// and a different choice of destination page.
        /// </summary>
        private async void BtnEsci_Clicked(object sender, EventArgs e)
        {
            IDeviceInterface device = DependencyService.Get<IDeviceInterface>();


            TimbraturaDipendente Timbratura = new TimbraturaDipendente();
            Timbratura.Id = GeneralUtil.generate();

            Timbratura.OrarioTimbratura = GeneralUtil.GetDateToday();
            Timbratura.IdDipendente = UserPreferences.LoadUserSelected();
            Timbratura.NumBadge = UserPreferences.LoadNumBadgeSelected();
            Timbratura.NumServizio = this.NumeroServizio;

            WrapperConfigurazioneApp app = UserPreferences.LoadSettings();
            if (app != null && app.LstFunzioni != null && app.LstFunzioni.Count > 0)
            {
                foreach (var item in app.LstFunzioni)
                {
                    if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE17))
                    {
                        if (item.FlAbilitato)
                        {
                            try
                            {
                                stackAcquisizioneGPSOffline.IsVisible = true;

                                var locator = CrossGeolocator.Current;
                                locator.DesiredAccuracy = 50;

                                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(3), null, true);
                                if (position == null)
                                    await DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertErrorAcquisizioneGps, "OK");

                                Timbratura.Latitudine = position?.Latitude.ToString().Replace(',', '.');
                                Timbratura.Longitudine = position?.Longitude.ToString().Replace(',', '.');
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertErrorAcquisizioneGps, "OK");
                                stackAcquisizioneGPSOffline.IsVisible = false;
                            }
                            finally
                            {
                                stackAcquisizioneGPSOffline.IsVisible = false;
                            }
                        }
                    }

                }
            }


            if (string.IsNullOrEmpty(entryCausaleTimbratura.Text))
                Timbratura.CausaleTimbratura = "000";
            else
                Timbratura.CausaleTimbratura = entryCausaleTimbratura.Text;

            // False marks the record as an exit, in contrast with the entry handler.
            Timbratura.FlagEntrata = false;
            Timbratura.CodLettoreBadge = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            Timbratura.CodiceImei = DependencyService.Get<IDeviceInterface>().GetIdentifier();


            DbHelper.CreateTableTimbrature();

            bool flInserito = DbHelper.InsertTimbrature(Timbratura);
            DbHelper.SelectTimbrature();

            if (flInserito)
            {
                await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleInfo, Properties.Resources.LblExit, "OK");
                // Picks the destination from the last product used: null or DIPAPP leads to
                // HomePage and PAIAPP leads to HomePageQuasato. Any other value pushes no page,
                // and this page is still removed.
                if(UserPreferences.LoadUltimoProdottoUsato() == null) await Navigation.PushAsync(new HomePage()); else if(UserPreferences.LoadUltimoProdottoUsato() != null)
                { 
                        if(UserPreferences.LoadUltimoProdottoUsato().Equals(CacheConstants.PAIAPP))
                        {
                           await Navigation.PushAsync(new HomePageQuasato());
                        }
                        else if(UserPreferences.LoadUltimoProdottoUsato().Equals(CacheConstants.DIPAPP))
                        {
                           await Navigation.PushAsync(new HomePage());
                        }
                }
                
                // Runs after whichever page was pushed, so this page leaves the back stack.
                Navigation.RemovePage(this);
            }
        }
    }
}
