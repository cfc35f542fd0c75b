/*
 * Hosts the master-detail page, setting MasterPageQuasato's visibility from the constructor flag,
 * and then syncs with the server. It fetches configuration for the selected user and uploads the
 * Timbrature and exception logs stored in the local database. SetConfiguratione runs as async void
 * from the constructor, so the constructor returns before these awaited calls, which run one after
 * another, have finished.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.Core.ViewModels;
using Plugin.Connectivity;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageQuasato : MasterDetailPage
    {
        public List<MasterPageItem> lst { get; set; }
        public List<MasterPageItem> lstImpostazioni = null;

        public MainPageQuasato(bool viewLaunch)
        {
            InitializeComponent();
            // viewLaunch only toggles MasterPageQuasato's visibility, and the configuration and
            // uploads run either way.
            MasterPageQuasato.IsVisible = viewLaunch;
            SetConfiguratione();
        }

        private async void SetConfiguratione()
        {
            var idDipendente = UserPreferences.LoadUserSelected();
            
                await new RestService().ConfigurationSettings(idDipendente);
                var LstTimbrature = DbHelper.SelectTimbrature();
                var LstExeptions = DbHelper.SelectLogExeptions();
                await new RestService().SaveTimbratureDipendente(LstTimbrature);
                await new RestService().SaveLogExeption(LstExeptions);
         
        }
    }
}
