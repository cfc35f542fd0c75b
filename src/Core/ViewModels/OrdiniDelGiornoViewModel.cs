/*
 * Backs the orders-of-the-day list. RefreshCommand reads the filter properties (employee, date
 * range, sort field, whether to show cancelled items, whether to load by pay date), asks
 * RestService for the list and replaces LstODG. With a search text in DescrizioneOdg it uses the
 * text search, otherwise the per-employee lookup. Before the list is published, each item gets its
 * font weight, colour and status label from its cancelled flag and read date, and IsEmpty tells
 * the view whether anything came back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using Xamarin.Forms;

namespace DipendenteAppCross.Core.ViewModels
{
    public class OrdiniDelGiornoViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isSelected;
        private bool _isEmpty;
        private string _descrizioneOdg;
        private ObservableCollection<OrdineDelGiorno> _lstODG;
        private OrdineDelGiorno _selectedItem;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand RefreshCommand { get; protected set; }
        /// <summary>
        /// These plain properties carry the query; they raise no change notification and are read
        /// only when RefreshCommand runs.
        /// </summary>
        public string IdDipendente { get; set; }
        public DateTime DtInizio { get; set; }
        public DateTime DtFine { get; set; }
        public string SortingField { get; set; }
        public bool FlVisualizzaAnnullati { get; set; }
        public bool FlCaricaOdgByDtPaghe { get; set; }
        public ListView listView { get; set; }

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

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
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

        public string DescrizioneOdg
        {
            get { return _descrizioneOdg; }
            set
            {
                _descrizioneOdg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DescrizioneOdg)));
            }
        }

        public ObservableCollection<OrdineDelGiorno> LstODG
        {
            get { return _lstODG; }
            set
            {
                _lstODG = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstODG)));
            }
        }

        public OrdineDelGiorno SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedItem)));
            }
        }

        public OrdiniDelGiornoViewModel()
        {
            RefreshCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;

                    var service = new RestService(false);

                    List<OrdineDelGiorno> temp;
                    // A non-empty DescrizioneOdg switches to the text search, which does not take
                    // IdDipendente; both calls receive the negation of FlVisualizzaAnnullati.
                    if (!string.IsNullOrEmpty(DescrizioneOdg))
                    {
                        temp = await service.FindOdgRicerca(DtInizio, DtFine, DescrizioneOdg, !FlVisualizzaAnnullati, FlCaricaOdgByDtPaghe, SortingField);
                    }
                    else
                    {
                        temp = await service.FindOdg(IdDipendente, DtInizio, DtFine, null, !FlVisualizzaAnnullati, FlCaricaOdgByDtPaghe, SortingField, true);
                    }

                    if (GeneralUtil.IsFilledList(temp))
                    {
                        foreach (OrdineDelGiorno OdgSelected in temp)
                        {
                            // An item counts as unread when DtLettura is null or holds DateTime's
                            // default value (MinValue), the same test OrdineGiornoDettaglio uses
                            // before reporting a reading; unread items are shown in bold.
                            if (OdgSelected.DtLettura == null || (OdgSelected.DtLettura.HasValue && DateTime.Compare(OdgSelected.DtLettura.Value, new DateTime(1, 1, 1)) == 0))
                            {
                                OdgSelected.FontAttributes = FontAttributes.Bold;
                            }
                            else if (OdgSelected.DtLettura.HasValue)
                            {
                                OdgSelected.FontAttributes = FontAttributes.None;
                            }

                            // Cancellation takes precedence for colour: a cancelled item is red
                            // even if unread; otherwise an unread item is orange and a read one is
                            // green.
                            if (OdgSelected.FlAnnullato)
                            {
                                OdgSelected.ColorDocumento = Color.Red;
                            }
                            else if (OdgSelected.DtLettura == null || (OdgSelected.DtLettura.HasValue && DateTime.Compare(OdgSelected.DtLettura.Value, new DateTime(1, 1, 1)) == 0))
                            {
                                OdgSelected.ColorDocumento = Color.Orange;
                            }
                            else if (OdgSelected.DtLettura.HasValue)
                            {
                                OdgSelected.ColorDocumento = Color.Green;
                            }

                            // The status text follows the same precedence, so, for example, a
                            // cancelled item that was never read gets "Annullato", not "Non
                            // letto".
                            if (OdgSelected.FlAnnullato)
                            {
                                OdgSelected.StatusOdg = "Annullato";
                            }
                            else if (OdgSelected.DtLettura == null || (OdgSelected.DtLettura.HasValue && DateTime.Compare(OdgSelected.DtLettura.Value, new DateTime(1, 1, 1)) == 0))
                            {
                                OdgSelected.StatusOdg = "Non letto";
                            }
                            else if (OdgSelected.DtLettura.HasValue)
                            {
                                OdgSelected.StatusOdg = "Letto";
                            }
                        }
                    }

                    // With a null or empty result, IsEmpty becomes true and LstODG is replaced by
                    // an empty collection rather than null; the whole collection is swapped, so
                    // bindings update through the LstODG notification.
                    IsEmpty = !GeneralUtil.IsFilledList(temp);
                    LstODG = new ObservableCollection<OrdineDelGiorno>(temp ?? new List<OrdineDelGiorno>());
                }
                catch (Exception excep)
                {
                    // On an error, the previous LstODG and IsEmpty stay as they were, and the
                    // finally block still clears IsLoading.
                    ErrorHelper.ManageError(excep);
                }
                finally
                {
                    IsLoading = false;
                }
            });
        }
    }
}
