/*
 * Picks the application's first page from data saved on the device, and registers icon fonts and
 * startup services. The constructor creates the local database tables and sets the resource
 * culture on iOS and Android. It then reads the saved configuration, user and enabled functions to
 * choose between login, a launcher and the two module main pages. OnStart starts AppCenter, syncs
 * the logged user when a configuration exists, and subscribes to Firebase push notifications,
 * storing each refreshed token.
 */
using System;
using System.Diagnostics;

using Xamarin.Forms;
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteAppCross.Quasato.View;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Iconize;
using Plugin.Iconize.Fonts;
using Plugin.FirebasePushNotification;
using DipendenteAppCross.Core.Utility;
using Plugin.Connectivity;
using Microsoft.AppCenter.Push;
using System.Globalization;
using System.Reflection;
using DipendenteAppCross.Core.Interface;

namespace DipendenteAppCross
{
    public partial class App : Application
    {
        /// <summary>
        /// Both flags start false and are set only from the saved function list in the constructor.
        /// They then decide which module page opens and whether that page gets true.
        /// </summary>
        private bool quasatoAttivo = false;
        private bool dipAppAttiva = false;
        public App()
        {
            InitializeComponent();
            // The tables are created here, at construction, before any page or service can read or
            // write them.
            DbHelper.CreateTableTimbrature();
            DbHelper.CreateTableLogExeption();
            DbHelper.CreateTableLogApps();
            // Writes every embedded resource name of the MainPage assembly to debug output.
            var assembly = typeof(MainPage).GetTypeInfo().Assembly;
            foreach (var res in assembly.GetManifestResourceNames())
            {
                System.Diagnostics.Debug.WriteLine("Found resource: " + res);
            }
            // On other platforms no culture is set here, so Resources.Culture keeps its current
            // value.
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {


                 CultureInfo culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                 DipendenteAppCross.Properties.Resources.Culture = culture; // set the RESX for resource localization
                 DependencyService.Get<ILocalize>().SetLocale(culture); // set the Thread for locale-aware methods
            }
             ConfigurazioneApp settingsUserApp = UserPreferences.LoadConfigurazioneApp();
            User loggedUser = UserPreferences.LoadUserInformation();
            // A missing configuration or a missing user sends the app to login, even if the other
            // one is saved.
            if (settingsUserApp == null || loggedUser == null)
            {
                MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
               
                WrapperConfigurazioneApp settings = UserPreferences.LoadSettings();
                if (settings != null && settings.LstFunzioni != null && settings.LstFunzioni.Count > 0)
                {
                    foreach (var funz in settings.LstFunzioni)
                    {
                        // If several entries carry the same code, the last one in the list sets
                        // the flag, because each match overwrites it.
                        if (funz.TipoAbilitazione.Codice.Equals(CacheConstants.CONFPAI))
                        {
                            quasatoAttivo = funz.FlAbilitato;
                        }

                        if (funz.TipoAbilitazione.Codice.Equals(CacheConstants.CONFDIP))
                        {
                            dipAppAttiva = funz.FlAbilitato;
                        }
                    }

                    // The last used product chooses the module. The page gets true only when both
                    // modules are enabled. For example, last product DIPAPP with only CONFDIP
                    // enabled gives MainPage(false).
                    if (UserPreferences.LoadUltimoProdottoUsato() != null){

                        if (UserPreferences.LoadUltimoProdottoUsato().Equals(CacheConstants.PAIAPP))
                        {
                            if (quasatoAttivo && dipAppAttiva)
                            {
                                Application.Current.MainPage = new MainPageQuasato(true);
                            }
                            else
                            {
                                Application.Current.MainPage = new MainPageQuasato(false);
                            }
                        }else if (UserPreferences.LoadUltimoProdottoUsato().Equals(CacheConstants.DIPAPP)){
                            if (quasatoAttivo && dipAppAttiva)
                            {
                                Application.Current.MainPage = new MainPage(true);
                            }
                            else
                            {
                                Application.Current.MainPage = new MainPage(false);
                            }
                        }
                     }else{
                          // With no last product, both modules enabled leads to the launcher, and
                          // a single enabled module opens its own page. If neither is enabled, no
                          // page is set here.
                          if (quasatoAttivo && dipAppAttiva)
                            {

                                Application.Current.MainPage = new NavigationPage(new LauncherPage());
                            }
                            else if (quasatoAttivo && !dipAppAttiva)
                            {
                                //nasconde toolbar in caso di funzione singolo modulo
                                Application.Current.MainPage = new MainPageQuasato(false);
                            }
                            else if (!quasatoAttivo && dipAppAttiva)
                            {
                                Application.Current.MainPage = new MainPage(false);
                            }
                     }
              
                     
                }
                // Catches every path above that sets no page: an empty or missing function list,
                // no enabled module, or a last product that matches neither code.
                if (MainPage == null)
                {
                    MainPage = new NavigationPage(new LoginPage());
                }

            }
            // Registers the Material and Font Awesome icon modules. Pages already created in the
            // constructor are not rebuilt by this call.
            Iconize.With(new MaterialModule())
           .With(new FontAwesomeSolidModule())
           .With(new FontAwesomeRegularModule())
           .With(new FontAwesomeBrandsModule());
        }

        /// <summary>
        /// Because this is async void, an exception thrown after an await cannot be caught by the
        /// caller of OnStart.
        /// </summary>
        protected override async void OnStart()
        {

            // Handle when your app starts
            AppCenter.Start("ios={Your iOS App secret here};" +
                                       "uwp={Your UWP App secret here};" +
                                       "android={Your Android App secret here}",
                                       typeof(Analytics), typeof(Crashes), typeof(Push));

            // The user sync runs only when a saved configuration exists. Startup waits for it
            // before subscribing to push.
            if (UserPreferences.LoadConfigurazioneApp() != null)
            {
                RestService restService = new RestService(false);

                await restService.SyncUserLogged();
            }


            // Joins the "general" topic, so this device receives messages sent to that topic.
            CrossFirebasePushNotification.Current.Subscribe("general");
            CrossFirebasePushNotification.Current.OnTokenRefresh += async (s, p) =>
            {

                System.Diagnostics.Debug.WriteLine("TOKEN REC: " + p.Token);
                // Only a non-empty token is saved, so an empty refresh keeps the stored token.
                if (p != null && !string.IsNullOrEmpty(p.Token))
                {
                    var deviceId = DependencyService.Get<IDeviceInterface>().GetIdentifier();

                    UserPreferences.SaveTokenFCM(p.Token);
                }
            };

            System.Diagnostics.Debug.WriteLine("TOKEN: " + CrossFirebasePushNotification.Current.Token);


        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
