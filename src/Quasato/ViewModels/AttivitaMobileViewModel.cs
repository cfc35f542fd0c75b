/*
 * Supplies the bound view with the activities of the order held in Odg and the list of activity
 * types, both filled by RefreshCommand. Activities come from Odg itself when it already has some;
 * otherwise, when the device is online, they are fetched from the server by the order's id. Every
 * activity is then marked selected. Activity types come from UserPreferences; when none are stored
 * and the device is online they come from the server, and a non-empty reply is cached. If Odg is
 * unset, the command sets LstAttivita to null and loads only the types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Quasato.Models;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace DipendenteAppCross.Quasato.ViewModels
{
    public class AttivitaMobileViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private OrdineDelGiorno _odg;
        private ObservableCollection<AttivitaOdgMobile> _lstAttivita;
        private List<TipoAttivitaMobile> _lstTipoAttivita;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand RefreshCommand { get; protected set; }

        public bool IsLoading
        {
            get { return _isLoading; }
            // Raises PropertyChanged only when the value actually changes, while the other setters
            // raise it on every assignment, even of the same value.
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
                }
            }
        }

        public OrdineDelGiorno Odg
        {
            get { return _odg; }
            set
            {
                _odg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Odg)));
            }
        }

        public ObservableCollection<AttivitaOdgMobile> LstAttivita
        {
            get { return _lstAttivita; }
            set
            {
                _lstAttivita = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstAttivita)));
            }
        }

        public List<TipoAttivitaMobile> LstTipoAttivita
        {
            get { return _lstTipoAttivita; }
            set
            {
                _lstTipoAttivita = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstTipoAttivita)));
            }
        }

        public AttivitaMobileViewModel()
        {
            // The async lambda becomes an async void action, so Execute returns before loading
            // ends. IsLoading tracks progress, and errors are handled inside instead of reaching
            // the caller.
            RefreshCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;

                    var service = new RestService(false);

                    //attivita dell'odg: dalla cache, altrimenti dal server
                    if (Odg != null && !GeneralUtil.IsFilledCollection(Odg.LstAttivita) && CrossConnectivity.Current.IsConnected)
                    {
                        // Reached only when Odg has no activities and the device is online; a null
                        // or empty reply leaves Odg.LstAttivita as it was.
                        List<AttivitaOdgMobile> temp = await service.FindAttivitaByIdOdg(Odg.IdOrdineGiorno);
                        if (GeneralUtil.IsFilledList(temp))
                        {
                            // Stored on the Odg object itself, so a later refresh of the same
                            // object skips the server.
                            Odg.LstAttivita = new ObservableCollection<AttivitaOdgMobile>(temp);
                        }
                    }

                    if (Odg != null && Odg.LstAttivita != null)
                    {
                        //lo switch "seleziona tutte" parte attivo
                        foreach (AttivitaOdgMobile item in Odg.LstAttivita)
                        {
                            // On every refresh each activity is set to selected again, including
                            // any the user had cleared.
                            item.IsAttSelected = true;
                        }
                    }
                    // Exposes the same collection instance as Odg.LstAttivita, so a change made
                    // through either one is seen by both.
                    LstAttivita = Odg != null ? Odg.LstAttivita : null;

                    LstTipoAttivita = await LoadTipoAttivita();
                }
                catch (Exception excep)
                {
                    // An exception in either load skips the remaining steps, and finally still
                    // resets IsLoading.
                    ErrorHelper.ManageError(excep);
                }
                finally
                {
                    IsLoading = false;
                }
            });
        }

        //tipi di attivita: dalla cache, altrimenti dal server
        public static async Task<List<TipoAttivitaMobile>> LoadTipoAttivita()
        {
            // Stored types win. The server is asked only when none are stored and the device is
            // online; otherwise the stored value is returned, and it may be null or empty.
            List<TipoAttivitaMobile> tipi = UserPreferences.LoadTipoAttivita();
            if (!GeneralUtil.IsFilledList(tipi) && CrossConnectivity.Current.IsConnected)
            {
                tipi = await new RestService(false).FindAllAttivita();
                if (GeneralUtil.IsFilledList(tipi))
                {
                    // Only a non-empty reply is cached, so after an empty reply the next call asks
                    // the server again.
                    UserPreferences.SaveTipoAttivita(tipi);
                }
            }
            return tipi;
        }
    }
}
