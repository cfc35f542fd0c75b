/*
 * Backs the login screen: it holds the activation key (Tenant), username, password and recovery
 * email typed by the user, and exposes two commands. LoginCodeCommand stores these as the app
 * configuration before calling the activation service, then deletes the stored configuration again
 * if activation returns null or throws. LoginRecoveryCommand asks the service to send a password
 * recovery for the key and email. Both commands pass the view model itself to RestService and show
 * progress through IsLoading.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using Xamarin.Forms;

namespace DipendenteAppCross.Core.ViewModels
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private string _tenant;
        private string _username;
        private string _password;
        private string _emailUtente;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand LoginCodeCommand { get; protected set; }
        public ICommand LoginRecoveryCommand { get; protected set; }

        /// <summary>
        /// Raises PropertyChanged only on a real change, unlike the string properties below, which
        /// notify on every set.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
                }
            }
        }

        //chiave di attivazione
        public string Tenant
        {
            get { return _tenant; }
            set
            {
                _tenant = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Tenant)));
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Username)));
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Password)));
            }
        }

        public string EmailUtente
        {
            get { return _emailUtente; }
            set
            {
                _emailUtente = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EmailUtente)));
            }
        }

        public LoginViewModel()
        {
            LoginCodeCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;

                    ConfigurazioneApp configurazione = new ConfigurazioneApp();
                    configurazione.ChiaveAttivazione = Tenant;
                    configurazione.Username = Username;
                    configurazione.Password = Password;
                    // The configuration is saved before AttivazioneApp runs, so it is already
                    // stored while the call is in progress; both failure paths below remove it
                    // again.
                    UserPreferences.SaveConfigurazioneApp(configurazione);

                    ConfigurazioneApp result = await new RestService(true).AttivazioneApp(Tenant, this);
                    // A null result means activation failed. The alert appears only if IsLoading
                    // is still true at this point, and this view model is passed to
                    // AttivazioneApp, so the flag's state here depends on that call; on success
                    // IsLoading is not reset here.
                    if (result == null)
                    {
                        UserPreferences.DeleteConfigurazioneApp();
                        if (IsLoading)
                        {
                            IsLoading = false;
                            await Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.ConduitNotFound, "OK");
                        }
                    }
                }
                catch (Exception excep)
                {
                    // Any exception also drops the saved configuration and clears the busy flag
                    // before ErrorHelper handles the error.
                    UserPreferences.DeleteConfigurazioneApp();
                    IsLoading = false;
                    ErrorHelper.ManageError(excep);
                }
            });

            LoginRecoveryCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;

                    await new RestService(true).RecuperoPasswordConduit(Tenant, EmailUtente, this);
                }
                catch (Exception excep)
                {
                    ErrorHelper.ManageError(excep);
                }
                finally
                {
                    // Unlike the login command, recovery always clears IsLoading, whether the call
                    // succeeds or throws.
                    IsLoading = false;
                }
            });
        }
    }
}
