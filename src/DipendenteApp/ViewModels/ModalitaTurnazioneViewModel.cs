/*
 * View model that loads the Turno list for IdDipendente through
 * RestService.FindOperativitaDipendente and derives DescrizioneTurno from it for binding.
 * RefreshCommand and RefreshListCommand both call CaricaTurnazione. They differ only in the flag
 * they set around the call, IsLoading or IsRefreshing. Errors are caught inside the loader, so the
 * flag is reset after a failed request as well.
 */
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.ViewModels
{
    public class ModalitaTurnazioneViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isRefreshing;
        private string _descrizioneTurno;
        private List<Turno> _lstTurnazione;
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
        /// This setter notifies on every assignment, unlike IsLoading, which notifies only on a
        /// change.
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

        public string DescrizioneTurno
        {
            get { return _descrizioneTurno; }
            set
            {
                _descrizioneTurno = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DescrizioneTurno)));
            }
        }

        public List<Turno> LstTurnazione
        {
            get { return _lstTurnazione; }
            set
            {
                _lstTurnazione = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstTurnazione)));
            }
        }

        public ModalitaTurnazioneViewModel()
        {
            RefreshCommand = new Command(async () =>
            {
                IsLoading = true;
                await CaricaTurnazione();
                IsLoading = false;
            });

            RefreshListCommand = new Command(async () =>
            {
                IsRefreshing = true;
                await CaricaTurnazione();
                IsRefreshing = false;
            });
        }

        private async Task CaricaTurnazione()
        {
            try
            {
                // If the request throws, neither LstTurnazione nor DescrizioneTurno is touched.
                LstTurnazione = await new RestService(false).FindOperativitaDipendente(IdDipendente);
                // This must follow the list assignment because it reads LstTurnazione. The
                // description comes from the first entry only: with three turni it is the first
                // one's DescrizioneTurnazione. A null or empty list gives null, which clears the
                // bound text.
                DescrizioneTurno = LstTurnazione?.FirstOrDefault()?.DescrizioneTurnazione;
            }
            catch (Exception ex)
            {
                ErrorHelper.ManageError(ex);
            }
        }
    }
}
