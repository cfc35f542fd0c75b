/*
 * View model that loads one Dipendente record for IdDipendente through RestService when
 * RefreshCommand runs, with IsLoading raised around the request; IdDipendente must be set
 * beforehand because it is read at execution time.
 */
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.Models;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.ViewModels
{
    public class DipendenteViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private Dipendente _dipendente;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand RefreshCommand { get; protected set; }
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

        public Dipendente Dipendente
        {
            get { return _dipendente; }
            set
            {
                _dipendente = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Dipendente)));
            }
        }

        public DipendenteViewModel()
        {
            RefreshCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;
                    // Dipendente is assigned only when the call completes; on an exception the
                    // previous record stays bound.
                    Dipendente = await new RestService(false).FindInfoDipendenteByIdDipendente(IdDipendente);
                }
                catch (Exception ex)
                {
                    ErrorHelper.ManageError(ex);
                }
                finally
                {
                    // The finally block clears IsLoading after success and failure alike, and the
                    // setter notifies only on an actual change.
                    IsLoading = false;
                }
            });
        }
    }
}
