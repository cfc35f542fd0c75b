/*
 * View model that loads the Documento list for IdDipendente through RestService and publishes it
 * to bound views through PropertyChanged. RefreshCommand and RefreshListCommand share the one
 * loader, CaricaDocumenti. They differ only in the busy flag they raise around it: IsLoading for
 * the first, IsRefreshing for the second. IdDipendente has to be set before either command runs,
 * because it is read only when the request is made.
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
    public class BachecaViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isRefreshing;
        private List<Documento> _lstDocumenti;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand RefreshCommand { get; protected set; }
        public ICommand RefreshListCommand { get; protected set; }
        public string IdDipendente { get; set; }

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
        /// Unlike IsLoading, this setter raises PropertyChanged on every assignment, even when the
        /// value is unchanged.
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

        public List<Documento> LstDocumenti
        {
            get { return _lstDocumenti; }
            set
            {
                _lstDocumenti = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstDocumenti)));
            }
        }

        public BachecaViewModel()
        {
            RefreshCommand = new Command(async () =>
            {
                IsLoading = true;
                // CaricaDocumenti catches request errors itself, so after a failed load control
                // returns here and the flag is still cleared.
                await CaricaDocumenti();
                IsLoading = false;
            });

            RefreshListCommand = new Command(async () =>
            {
                IsRefreshing = true;
                await CaricaDocumenti();
                IsRefreshing = false;
            });
        }

        private async Task CaricaDocumenti()
        {
            try
            {
                // The list is replaced only when the call returns; if it throws, LstDocumenti
                // keeps the previous list and the error goes to ErrorHelper.ManageError.
                LstDocumenti = await new RestService(false).FindDocumentiByIdDipendente(IdDipendente);
            }
            catch (Exception ex)
            {
                ErrorHelper.ManageError(ex);
            }
        }
    }
}
