/*
 * Records an employee's clock-in or clock-out punch as a row in a local table, optionally stamped
 * with a GPS position. The constructor loads the selected employee into the view model, refreshes
 * it, and, when function OPE20 is enabled and the cached OrdineDelGiorno list isn't filled, starts
 * a download of today's list. The NFC handler decodes the first NDEF record of each scanned tag
 * into Tagletto. Both button handlers build a TimbraturaDipendente the same way and differ only in
 * FlagEntrata and the message shown; on a successful insert they replace this page with HomePage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Geolocator;
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Interface;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using Xamarin.Forms;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.ViewModels;
using Plugin.Geolocator.Abstractions;
using DipendenteAppCross.Properties;
using Poz1.NFCForms.Abstract;
using NdefLibrary.Ndef;
using DipendenteAppCross.DipendenteApp.View;
using System.Net.Http;

namespace DipendenteAppCross.View
{
	public partial class Timbrature : BaseContent
    {
        /// <summary>
        /// Set only on Android, so it stays null on every other platform.
        /// </summary>
        private readonly INfcForms device;
        /// <summary>
        /// Text of the last tag scanned by HandleNewTag; empty string when that tag's message had
        /// no records.
        /// </summary>
        string Tagletto;
    

        public Timbrature()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == "Android")
            {
                device = DependencyService.Get<INfcForms>();

            }
            // The selected employee is assigned before RefreshCommand runs, so the refresh runs
            // with that employee already set.
            viewModel.IdDipendente = UserPreferences.LoadUserSelected();        
            viewModel.RefreshCommand.Execute(null);
            WrapperConfigurazioneApp Settings = UserPreferences.LoadSettings();
            // Every entry enabled for OPE20 re-checks the cache; the download is fire-and-forget,
            // so the constructor returns before it completes.
            foreach (AbilitaFunzione item in Settings.LstFunzioni)
            {
                if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE20) && item.FlAbilitato)
                {
                    if(!UserPreferences.LoadOdgsQuasato().IsFilledList())
                    {
                        ScaricaOdgQuasato();
                    }                        
                }
            }

        }

        protected override void HandleNewTag(object sender, NfcFormsTag e)
        {
            Tagletto = readNDEFMEssage(e.NdefMessage);

        }

        /// <summary>
        /// Being async void, the constructor can't await it; the progress label is set first, then
        /// the fetched list is saved over the cached one.
        /// </summary>
        protected async void ScaricaOdgQuasato()
        {
            HomePageViewModel.Current.IsLoaded = DipendenteAppCross.Properties.Resources.LblDownProgress;
            // Start and end are both today's date, so only today's items for the selected employee
            // are requested.
            List<OrdineDelGiorno> temp = await new RestService(false).FindOdg(DateTime.Now.Date, DateTime.Now.Date, null, UserPreferences.LoadUserSelected(), false);
            UserPreferences.SaveOdgsQuasato(temp);
        }

        /// <summary>
        /// Parses the first record as an NFC Forum Text payload: in the status byte, bit 7 picks
        /// UTF-8 (0) or UTF-16BE (1) and the low 6 bits give the language-code length, with the
        /// text after that code. Example: payload 0x02 'e' 'n' 'h' 'i' gives UTF-8, langCodeLen 2,
        /// decoding 2 bytes from index 3 as "hi".
        /// </summary>
        private string readNDEFMEssage(NdefMessage message)
        {

            string tagContent = "";
            // A null or empty message yields "" instead of throwing.
            if (message != null && message.Count > 0)
            {


                var record = message.ElementAt(0);
                var ndefPayload = record.Payload;

                var tagEncoding = (ndefPayload[0] & 0x80) == 0 ? "UTF-8" : "UTF-16BE";
                int langCodeLen = ndefPayload[0] & 0x3f;

                tagContent = System.Text.Encoding.GetEncoding(tagEncoding).GetString(ndefPayload, langCodeLen + 1, ndefPayload.Length - langCodeLen - 1);

            }
            return tagContent;
        }

        /// <summary>
        /// Clock-in: builds the punch with FlagEntrata true, saves it, and leaves the page only if
        /// the insert reports success.
        /// </summary>
        async void btnEntra_Clicked(System.Object sender, System.EventArgs e)
        {
            IDeviceInterface device = DependencyService.Get<IDeviceInterface>();
            TimbraturaDipendente Timbratura = new TimbraturaDipendente();
            Timbratura.Id = GeneralUtil.generate();
            Timbratura.OrarioTimbratura = GeneralUtil.GetDateToday();
            Timbratura.IdDipendente = UserPreferences.LoadUserSelected();
            Timbratura.NumBadge = UserPreferences.LoadNumBadgeSelected();
            WrapperConfigurazioneApp settings = UserPreferences.LoadSettings();
            // GPS is captured only when an OPE17 entry is enabled; with missing or empty settings
            // the punch is saved without coordinates.
            if (settings != null && settings.LstFunzioni != null && settings.LstFunzioni.Count > 0)
            {
                foreach (AbilitaFunzione item in settings.LstFunzioni)
                {
                    if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE17))
                    {
                        if (item.FlAbilitato)
                        {
                            try
                            {
                                this.stackAcquisizioneGPS.IsVisible = true;
                                IGeolocator locator = CrossGeolocator.Current;
                                // Accuracy in metres requested from the Geolocator plugin.
                                locator.DesiredAccuracy = 50;
                                // Waits at most 3 seconds, with no cancellation token, and asks
                                // for heading as well.
                                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(3), null, true);
                                // A null position only triggers the alert; the null-conditional
                                // reads below then leave both coordinates null.
                                if(position == null)
                                {
                                    await DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleAttenzione, DipendenteAppCross.Properties.Resources.AlertErrorAcquisizioneGps, "OK");
                                }
                                // Converts a culture decimal comma to a dot, e.g. "45,4642"
                                // becomes "45.4642", so the stored text doesn't depend on the
                                // device locale.
                                Timbratura.Latitudine = position?.Latitude.ToString().Replace(',', '.');
                                Timbratura.Longitudine = position?.Longitude.ToString().Replace(',', '.');
                            }
                            catch (Exception ex)
                            {
                                // A failure in the location lookup is shown to the user and the
                                // punch is still saved without coordinates.
                                await DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleAttenzione, DipendenteAppCross.Properties.Resources.AlertErrorAcquisizioneGps, "OK");
                                this.stackAcquisizioneGPS.IsVisible = false;
                            }
                            finally
                            {
                                // Hides the acquisition indicator on both success and failure.
                                this.stackAcquisizioneGPS.IsVisible = false;
                                
                            }

                        }

                    }
                }
            }

            // An empty or null cause falls back to the code "000".
            if (string.IsNullOrEmpty(entryCausaleTimbratura.Text))
            {                
                Timbratura.CausaleTimbratura = "000";
            }
            else
            {
                Timbratura.CausaleTimbratura = entryCausaleTimbratura.Text;
            }            
            Timbratura.NotaTimbratura = entryNotaTimbratura.Text;
            Timbratura.FlagEntrata = true;
            // Both the badge-reader code and the IMEI field get the same device identifier.
            Timbratura.CodLettoreBadge = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            Timbratura.CodiceImei = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            // Ensures the table exists before every insert.
            DbHelper.CreateTableTimbrature();
            bool flInserito = DbHelper.InsertTimbrature(Timbratura);
            // When the insert fails, no message is shown and the user stays on this page.
            if(flInserito)
            {
                await Application.Current.MainPage.DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleInfo, DipendenteAppCross.Properties.Resources.LblEnter, "OK");
                // HomePage is pushed first and this page removed afterwards, so going back doesn't
                // return to the punch form.
                await Navigation.PushAsync(new HomePage());
                Navigation.RemovePage(this);
            }

        }

        /// <summary>
        /// Clock-out: the same steps as btnEntra_Clicked, with FlagEntrata false, the exit message
        /// and an extra SelectTimbrature call after the insert.
        /// </summary>
        async void btnEsci_Clicked(System.Object sender, System.EventArgs e)
        {
            IDeviceInterface device = DependencyService.Get<IDeviceInterface>();
            TimbraturaDipendente Timbratura = new TimbraturaDipendente();
            Timbratura.Id = GeneralUtil.generate();
            Timbratura.OrarioTimbratura = GeneralUtil.GetDateToday();
            Timbratura.IdDipendente = UserPreferences.LoadUserSelected();
            Timbratura.NumBadge = UserPreferences.LoadNumBadgeSelected();
            WrapperConfigurazioneApp settings = UserPreferences.LoadSettings();
            if (settings != null && settings.LstFunzioni != null && settings.LstFunzioni.Count > 0)
            {
                foreach (AbilitaFunzione item in settings.LstFunzioni)
                {
                    if (item.TipoAbilitazione.Codice.Equals(CacheConstants.OPE17))
                    {
                        if (item.FlAbilitato)
                        {
                            try
                            {
                                this.stackAcquisizioneGPS.IsVisible = true;

                                IGeolocator locator = CrossGeolocator.Current;
                                locator.DesiredAccuracy = 50;
                                var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(3), null, true);
                                if (position == null)
                                {
                                    await DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleAttenzione, DipendenteAppCross.Properties.Resources.AlertErrorAcquisizioneGps, "OK");
                                }
                                // Same comma-to-dot conversion as for clock-in; a null position
                                // leaves both fields null.
                                Timbratura.Latitudine = position?.Latitude.ToString().Replace(',', '.');
                                Timbratura.Longitudine = position?.Longitude.ToString().Replace(',', '.');
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleAttenzione, DipendenteAppCross.Properties.Resources.AlertErrorAcquisizioneGps, "OK");
                                this.stackAcquisizioneGPS.IsVisible = false;
                            }
                            finally
                            {
                                this.stackAcquisizioneGPS.IsVisible = false;
                            }
                        }
                    }
                }
            }


            if (string.IsNullOrEmpty(entryCausaleTimbratura.Text))
            {
                Timbratura.CausaleTimbratura = "000";
            }
            else
            {
                Timbratura.CausaleTimbratura = entryCausaleTimbratura.Text;
            } 
            Timbratura.NotaTimbratura = entryNotaTimbratura.Text;
            // False marks this punch as an exit.
            Timbratura.FlagEntrata = false;
            Timbratura.CodLettoreBadge = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            Timbratura.CodiceImei = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            DbHelper.CreateTableTimbrature();
            bool flInserito = DbHelper.InsertTimbrature(Timbratura);
            DbHelper.SelectTimbrature();
            if (flInserito)
            {
                // Shown only after a successful insert, before navigating to HomePage.
                await Application.Current.MainPage.DisplayAlert(DipendenteAppCross.Properties.Resources.AlertTitleInfo, DipendenteAppCross.Properties.Resources.LblExit, "OK");
                await Navigation.PushAsync(new HomePage());
                Navigation.RemovePage(this);
            }

        }   
    }
}
