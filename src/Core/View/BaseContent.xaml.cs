/*
 * Base page that starts uploads of locally stored data when constructed: offline time records
 * through the sync service, and exception and event logs through RestService. On Android it also
 * fetches the NFC service and attaches HandleNewTag only while the page is visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using Poz1.NFCForms.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseContent : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Null on platforms other than Android, so OnAppearing and OnDisappearing skip the NewTag
        /// hookup there.
        /// </summary>
        private readonly INfcForms device;

        public new event PropertyChangedEventHandler PropertyChanged;

        public BaseContent()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == Device.Android)
            {
                device = DependencyService.Get<INfcForms>(DependencyFetchTarget.GlobalInstance);
            }
            // These async void calls are not awaited, so the constructor returns before the
            // uploads finish.
            ScaricaTimbratureOffline();
            ScaricaLogEccezioni();
            ScaricaEventiLog();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (device != null)
            {
                device.NewTag += HandleNewTag;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (device != null)
            {
                // Pairs with the attach in OnAppearing, so repeated appearances add no duplicate
                // handlers.
                device.NewTag -= HandleNewTag;
            }
        }

        protected async void ScaricaTimbratureOffline()
        {
            SynchronitationService.getInstance().startSyncTimbrature();
        }

        protected async void ScaricaLogEccezioni()
        {
            List<LogExeptionApp> LstExeptions = DbHelper.SelectLogExeptions();
            // Uploads only when IsFilledList accepts the list.
            if (GeneralUtil.IsFilledList(LstExeptions))
            {
                await new RestService(false).SaveLogExeption(LstExeptions);
            }
        }

        protected async void ScaricaEventiLog()
        {
            List<LogApp> LstLogs = DbHelper.SelectLogApps();
            if (GeneralUtil.IsFilledList(LstLogs))
            {
                await new RestService(false).SaveLogApps(LstLogs);
            }
        }

        /// <summary>
        /// Empty here; subclasses override it to react to scanned tags.
        /// </summary>
        protected virtual async void HandleNewTag(object sender, NfcFormsTag e)
        {
        }
    }
}
