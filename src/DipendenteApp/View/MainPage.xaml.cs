/*
 * Main master-detail page: construction sets the master pane's visibility from viewLaunch, then
 * starts an asynchronous sync that loads configuration settings for the id from
 * UserPreferences.LoadUserSelected and uploads locally stored timbrature and exception logs
 * through RestService.
 */
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{    
    [XamlFilePath("DipendenteApp\\View\\MainPage.xaml")]
    public partial class MainPage : MasterDetailPage
    {
        public List<MasterPageItem> lst { get; set; }
        public List<MasterPageItem> lstImpostazioni = null;

        public MainPage(bool viewLaunch)
        {
            InitializeComponent();
            MasterPage.IsVisible = viewLaunch;
            // SetConfiguratione is async void and not awaited, so the constructor returns before
            // its REST calls complete.
            SetConfiguratione();
        }

        private async void SetConfiguratione()
        {
            string idDipendente = UserPreferences.LoadUserSelected();
            // Each step is awaited in order, so uploads start only after configuration finishes.
            await new RestService(false).ConfigurationSettings(idDipendente);
            List<TimbraturaDipendente> LstTimbrature = DbHelper.SelectTimbrature();
            List<LogExeptionApp> LstExeptions = DbHelper.SelectLogExeptions();
            await new RestService(false).SaveTimbratureDipendente(LstTimbrature);
            await new RestService(false).SaveLogExeption(LstExeptions);
        }
    }
}
