/*
 * Exposes a list of shift-change summaries for binding, loaded through RestService for the
 * employee in IdDipendente. Two commands run the same load and differ only in which busy flag,
 * IsLoading or IsRefreshing, they set during the call and clear in finally. Each assignment to
 * LstCambio sorts the list by Numero, descending, and raises PropertyChanged so bound views
 * update.
 */
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged by hand, naming each property as a string literal.
    /// </summary>
    public class WrapperRichiestaCambioTurnoModel : System.ComponentModel.INotifyPropertyChanged
    {
        bool _isLoading;
        bool _isRefreshing = false;

        List<WrapperRichiestaCambioTurno> _lstCambio;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public System.Windows.Input.ICommand RefreshCommand { get; protected set; }
        public System.Windows.Input.ICommand RefreshListCommand { get; protected set; }

        /// <summary>
        /// Must be set before either command runs, because both pass it to
        /// FindRiepilogoCambioTurno.
        /// </summary>
        public string IdDipendente { get; set; }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                // Notifies only on a real change, unlike IsRefreshing, which notifies on every
                // assignment.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsLoading"));
                }
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsRefreshing"));
            }
        }

        public List<WrapperRichiestaCambioTurno> LstCambio
        {
            get { return _lstCambio; }
            set
            {
                _lstCambio = value;
                // Null is stored as is and still notifies; any other list is replaced by a new
                // sorted list, so the getter returns that copy, not the list that was assigned.
                if (_lstCambio != null)
                {
                    _lstCambio = _lstCambio.OrderByDescending(o => o.Numero).ToList();
                }

                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("LstCambio"));
            }
        }

        public WrapperRichiestaCambioTurnoModel()
        {
            // Sets IsLoading for the duration of one fetch; on failure the previous LstCambio is
            // kept and the exception goes to ErrorHelper.ManageError.
            RefreshCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;

                    // A new RestService is made for each run.
                    var restService = new RestService(false);
                    LstCambio = await restService.FindRiepilogoCambioTurno(IdDipendente);
                }
                catch (Exception ex)
                {
                    ErrorHelper.ManageError(ex);
                }
                finally
                {
                    // Runs even after an error, so the busy flag is always cleared.
                    IsLoading = false;
                }
            });

            // Same fetch as RefreshCommand, but toggles IsRefreshing instead of IsLoading.
            RefreshListCommand = new Command(async () =>
            {
                try
                {
                    IsRefreshing = true;

                    var restService = new RestService(false);
                    LstCambio = await restService.FindRiepilogoCambioTurno(IdDipendente);
                }
                catch (Exception ex)
                {
                    ErrorHelper.ManageError(ex);
                }
                finally
                {
                    IsRefreshing = false;
                }
            });
        }
    }
}
