/*
 * View model that loads NotificaScadenza entries for IdDipendente and TipoScadenza through
 * RestService and stamps each entry with this view model's Icon and ColorMenu before publishing
 * the list. RefreshCommand and RefreshListCommand share CaricaScadenze and differ only in the flag
 * they toggle, IsLoading or IsRefreshing. The four input properties are plain auto-properties read
 * at load time. Changing them has no visible effect until the next refresh.
 */
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.ViewModels
{
    public class ScadenzarioViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isRefreshing;
        private bool _isEmpty;
        private List<NotificaScadenza> _lstScadenze;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand RefreshCommand { get; protected set; }
        public ICommand RefreshListCommand { get; protected set; }
        public string IdDipendente { get; set; }
        public string TipoScadenza { get; set; }
        public Color ColorMenu { get; set; }
        public string Icon { get; set; }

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

        /// <summary>
        /// Notifies on every assignment, even of an unchanged value, unlike IsLoading and IsEmpty.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRefreshing)));
            }
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            set
            {
                if (_isEmpty != value)
                {
                    _isEmpty = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEmpty)));
                }
            }
        }

        public List<NotificaScadenza> LstScadenze
        {
            get { return _lstScadenze; }
            set
            {
                _lstScadenze = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstScadenze)));
            }
        }

        public ScadenzarioViewModel()
        {
            RefreshCommand = new Command(async () =>
            {
                IsLoading = true;
                await CaricaScadenze();
                IsLoading = false;
            });

            RefreshListCommand = new Command(async () =>
            {
                IsRefreshing = true;
                await CaricaScadenze();
                IsRefreshing = false;
            });
        }

        private async Task CaricaScadenze()
        {
            try
            {
                var lst = await new RestService(false).FindScadenze(IdDipendente, TipoScadenza);
                // A null reply skips the loop instead of throwing, and it is still assigned below.
                if (lst != null)
                {
                    // Icon and ColorMenu are written onto the items before LstScadenze is set, so
                    // the rows already carry them when the binding first reads the list.
                    foreach (var scadenza in lst)
                    {
                        scadenza.Icon = Icon;
                        scadenza.ColorMenu = ColorMenu;
                    }
                }
                LstScadenze = lst;
                // IsEmpty is true for null or zero items; if the request throws, neither IsEmpty
                // nor LstScadenze changes.
                IsEmpty = lst == null || lst.Count == 0;
            }
            catch (Exception ex)
            {
                ErrorHelper.ManageError(ex);
            }
        }
    }
}
