/*
 * Builds the home page, starts a version check and, when the connection label is visible, either
 * reuses the Odg list cached in UserPreferences or downloads today's list for the selected user.
 * Progress is reported through the shared HomePageViewModel.Current.IsLoaded text, and the refresh
 * button reruns the same download.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.ViewModels;
using DipendenteAppCross.Core.View;
using Plugin.Iconize;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageQuasato : BaseContent
    {
        public HomePageQuasato()
        {
            InitializeComponent();
            VerificaAggiornamenti();
            // The cache is checked only while idLabelConnessione is visible: an empty or missing
            // list triggers a download, and a filled one just marks the data as loaded.
            if (idLabelConnessione.IsVisible)
            {
                var TempOdg = UserPreferences.LoadOdgsQuasato();
                if (GeneralUtil.IsFilledList(TempOdg) == false)
                {
                    ScaricaOdgQuasato();
                }
                else
                {
                    HomePageViewModel.Current.IsLoaded = Properties.Resources.LblDownLoaded;
                }
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so the constructor returns before
        /// the download finishes.
        /// </summary>
        protected async void ScaricaOdgQuasato()
        {
            HomePageViewModel.Current.IsLoaded = Properties.Resources.LblDownProgress;
            RestService serviceRest = new RestService();
            // Start and end dates are both today, so only today's entries are requested.
            var TempOdg = await serviceRest.FindOdg(DateTime.Now.Date, DateTime.Now.Date, null, UserPreferences.LoadUserSelected());
            // A null result leaves the existing cache untouched.
            if (TempOdg != null) UserPreferences.SaveOdgsQuasato(TempOdg);
        }

        private async void VerificaAggiornamenti()
        {
            //il 4 è il codice della app nel sistema
            RestService serviceRest = new RestService();
            var Result = await serviceRest.CheckVersioneApp("4");
        }

        void BtnRefresh_OnClicked(System.Object sender, System.EventArgs e)
        {
            ScaricaOdgQuasato();
        }
    }
}
