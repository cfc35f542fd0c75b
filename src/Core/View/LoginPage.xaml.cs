/*
 * Login page that can fill in credentials from an NFC badge. The constructor makes a tap on the
 * recovery label push the recovery page and, on Android only, gets the NFC service. When a tag
 * arrives, HandleNewTag decodes the first NDEF record as text and expects three '@'-separated
 * parts: code, user and password. It copies them into the entry fields and runs the view model's
 * login command; any other content shows an alert. Exceptions raised while handling a tag are
 * written to the local exception log instead of propagating.
 */
using System;
using System.Linq;
using System.Text;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.ViewModels;
using DipendenteAppCross.Properties;
using NdefLibrary.Ndef;
using Newtonsoft.Json;
using Poz1.NFCForms.Abstract;
using Xamarin.Forms;
using DipendenteAppCross.Core.Utility;

namespace DipendenteAppCross.Core.View
{
    public partial class LoginPage : BaseContent
    {
        /// <summary>
        /// Stays null on platforms other than Android.
        /// </summary>
        private readonly INfcForms device;
        private string Tagletto;
        public LoginPage()
        {
            InitializeComponent();
            BtnRecuperoPasswordLabel.GestureRecognizers.Add(
           new TapGestureRecognizer
           {
               Command = new Command(() =>
               {
                   BtnRecuperoPassword_Clicked();
               }),
               NumberOfTapsRequired = 1
           });

            if (Device.RuntimePlatform == Device.Android)
            {
                device = DependencyService.Get<INfcForms>();
            }
            
        }
        private async void BtnRecuperoPassword_Clicked()
        {
            var recPage = new RecoveryPage();
            await Navigation.PushAsync(recPage);
        }

        protected override async void HandleNewTag(object sender, NfcFormsTag e)
        {
            try
            {
                //solo la pagina di login visibile legge il badge
                if (Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() != this) return;
                Tagletto = ReadNDEFMEssage(e.NdefMessage);
                // A text such as "C1@user1@pw1" gives three parts. Any other count shows the
                // incorrect-badge alert, including an empty result or a password that contains
                // '@'.
                if (!String.IsNullOrEmpty(Tagletto) && Tagletto.Split('@').Length == 3)
                {
                    string[] DatiAccesso = Tagletto.Split('@');
                    if (DatiAccesso.Length == 3)
                    {
                        code.Text = DatiAccesso[0];
                        user.Text = DatiAccesso[1];
                        password.Text = DatiAccesso[2];

                        // The command runs only after all three fields hold the badge values, with
                        // this page as its parameter.
                        logModel.LoginCodeCommand.Execute(this);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleInfo, "Badge non corretto", "OK");
                }


            }
            catch (Exception ex)
            {
                
                // Catching here keeps an exception from escaping this async void handler, and logs
                // it with the currently selected user.
                LogExeptionApp Log = GeneralUtil.GetLogExeption(UserPreferences.LoadUserSelected(), ex.ToString());
                Boolean flInserito = DbHelper.InsertLogExeption(Log);
                
            }
        }
        private String ReadNDEFMEssage(NdefMessage message)
        {
            // An empty string comes back for a null or empty message or a null payload, and the
            // caller treats it as an incorrect badge.
            String rtnMex = "";
            if (message != null && message.Count > 0)
            {
                byte[] payload = message.ElementAt(0).Payload;
                if (payload != null)
                {
                    // In an NDEF text record, the low six bits of the first byte give the
                    // language-code length, and the text follows that code. For example, payload
                    // 0x02 'e' 'n' 'H' 'i' gives length 2, so decoding starts at index 3 and reads
                    // 2 bytes: "Hi".
                    int languageCodeLength = payload[0] & 0x3F;
                    rtnMex = Encoding.UTF8.GetString(payload, languageCodeLength + 1, payload.Length - languageCodeLength - 1);

                }

              
            }
            return rtnMex;
        }
    }
}
