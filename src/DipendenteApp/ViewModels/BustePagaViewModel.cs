/*
 * View model that fetches DocumentoPersonale entries for IdDipendente and the date in selected
 * through RestService.FindBustePaga. It publishes them together with IsEmpty and IsLoading for
 * binding. RefreshCommand is the only loader, and it reads selected and IdDipendente at the moment
 * it runs, so both must be set from outside first. ListaAnni only stores and announces whatever
 * list is assigned to it.
 */
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.ViewModels
{
    public class BustePagaViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isEmpty;
        private List<int> _listaAnni;
        private List<DocumentoPersonale> _lstDocumenti;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand RefreshCommand { get; protected set; }
        public string IdDipendente { get; set; }
        public DateTime selected { get; set; }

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

        public List<int> ListaAnni
        {
            get { return _listaAnni; }
            set
            {
                _listaAnni = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ListaAnni)));
            }
        }

        public List<DocumentoPersonale> LstDocumenti
        {
            get { return _lstDocumenti; }
            set
            {
                _lstDocumenti = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstDocumenti)));
            }
        }

        public BustePagaViewModel()
        {
            RefreshCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;
                    // The date is copied before the await so a reply can be matched to the date it
                    // was requested for. Example: a run for 2021 is in flight when selected
                    // becomes 2022 and a second run starts. When the 2021 reply arrives,
                    // dtSelected no longer equals selected, so that reply is dropped. LstDocumenti
                    // and IsEmpty keep their values until the 2022 reply is applied.
                    var dtSelected = selected;
                    var lst = await new RestService(false).FindBustePaga(IdDipendente, dtSelected, true);
                    // vale solo la risposta dell'ultimo anno scelto
                    if (dtSelected == selected)
                    {
                        LstDocumenti = lst;
                        // A null reply and an empty list both count as empty, and IsEmpty notifies
                        // only when it flips.
                        IsEmpty = LstDocumenti == null || LstDocumenti.Count == 0;
                    }
                }
                catch (Exception ex)
                {
                    ErrorHelper.ManageError(ex);
                }
                finally
                {
                    // Runs after a success, a dropped reply or a caught error alike.
                    IsLoading = false;
                }
            });
        }
    }
}
