/*
 * Loads today's OrdineDelGiorno items through RestService and prepares them for a
 * TimbratureQuasato page. RefreshCommand searches by NumeroServizio or, when that is empty, by
 * IdDipendente. For a lone result it opens a detail page; otherwise it decorates every item with
 * colors, font and status. In both cases it publishes only the non-cancelled items in
 * LstODGTimbrature. RefreshRimandaCommand fetches unmanaged orders for NumeroServizio and
 * publishes all of them, decorated the same way, in LstODGTimbratureRimanda. Both commands share
 * IsLoading and IsEmpty and read NumeroServizio, IdDipendente and Pagina when they run, so those
 * must be set before a command executes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Quasato.View;
using Xamarin.Forms;

namespace DipendenteAppCross.Core.ViewModels
{
    internal class TimbraturaViewModel : INotifyPropertyChanged
    {
        private bool _isLoading;
        private bool _isSelected;
        private bool _isEmpty;
        /// <summary>
        /// Holds the filtered active list, which is null rather than an empty list when no order
        /// qualifies.
        /// </summary>
        private List<OrdineDelGiorno> _lstODGTimbrature;
        private List<OrdineDelGiorno> _lstODGTimbratureRimanda;
        private OrdineDelGiorno _selectedItem;
        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand RefreshCommand { get; protected set; }
        public ICommand RefreshRimandaCommand { get; protected set; }
        /// <summary>
        /// Fallback search key and, unless automatic shift change is enabled, the filter that keeps
        /// only matching orders in LstODGTimbrature.
        /// </summary>
        public string IdDipendente { get; set; }
        /// <summary>
        /// When non-empty it selects the search by service number in RefreshCommand;
        /// RefreshRimandaCommand fetches nothing without it.
        /// </summary>
        public string NumeroServizio { get; set; }
        /// <summary>
        /// Page used for navigation and for its FlAbilitaExtra and FlCambioTurnoAutomatico flags;
        /// every use checks it for null first.
        /// </summary>
        public TimbratureQuasato Pagina { get; set; }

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

        /// <summary>
        /// RefreshCommand assigns this more than once, and its last assignment reflects the
        /// filtered list, not the raw service result.
        /// </summary>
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

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same list is
        /// assigned again.
        /// </summary>
        public List<OrdineDelGiorno> LstODGTimbrature
        {
            get { return _lstODGTimbrature; }
            set
            {
                _lstODGTimbrature = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstODGTimbrature)));
            }
        }

        public List<OrdineDelGiorno> LstODGTimbratureRimanda
        {
            get { return _lstODGTimbratureRimanda; }
            set
            {
                _lstODGTimbratureRimanda = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstODGTimbratureRimanda)));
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

        public TimbraturaViewModel()
        {
            // Read once and captured by both commands only to set OdgProprietario; searching and
            // filtering use the IdDipendente property instead.
            var idDip = UserPreferences.LoadUserSelected();

            setAbilitazioni();

            // The async lambda runs fire-and-forget under Command, so every failure is caught
            // inside and handed to ErrorHelper.
            RefreshCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;

                    var service = new RestService(false);

                    List<OrdineDelGiorno> temp;
                    // Both searches ask for today only: start and end are both DateTime.Now.Date,
                    // local midnight of the current day.
                    if (!string.IsNullOrEmpty(NumeroServizio))
                    {
                        temp = await service.FindOdg(DateTime.Now.Date, DateTime.Now.Date, NumeroServizio);
                    }
                    else
                    {
                        // Reached only when NumeroServizio is null or empty, and that value is
                        // still passed along.
                        temp = await service.FindOdgByIdDipendente(IdDipendente, DateTime.Now.Date, DateTime.Now.Date, NumeroServizio);
                    }

                    if (temp != null && temp.Count > 0)
                    {
                        IsEmpty = false;

                        // A single order with the extra enablement off skips the decoration and
                        // goes straight to its detail page, but it still passes through the
                        // filtering below into LstODGTimbrature.
                        if (temp != null && temp.Count == 1 && Pagina != null && !Pagina.FlAbilitaExtra)
                        {

                            // setDettaglioOdg is async void, so the refresh continues and clears
                            // IsLoading without waiting for the navigation.
                            setDettaglioOdg(temp.ElementAt(0));
                        }
                        else
                        {
                            for (var i = 0; i < temp.Count; i++)
                            {
                                var OdgSelected = temp.ElementAt(i);
                                // Alternates by index: items 0, 1 and 2 get green, blue and green.
                                OdgSelected.AlertColor = i % 2 == 0 ? Color.Green : Color.Blue;


                                // A DtLettura equal to 0001-01-01 00:00 (DateTime.MinValue) counts
                                // as unread just like null, so both get bold text.
                                if (OdgSelected.DtLettura == null || (OdgSelected.DtLettura.HasValue && DateTime.Compare(OdgSelected.DtLettura.Value, new DateTime(1, 1, 1)) == 0))
                                {
                                    OdgSelected.FontAttributes = FontAttributes.Bold;
                                }
                                else if (OdgSelected.DtLettura.HasValue)
                                {
                                    OdgSelected.FontAttributes = FontAttributes.None;
                                }


                                // Cancellation outranks read state: a cancelled order is red
                                // whether read or not, otherwise unread is orange and read is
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

                                // The status text follows the same precedence as ColorDocumento:
                                // cancelled first, then unread, then read.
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

                                // Ownership compares the order's employee with idDip from user
                                // preferences, and an order with a null or empty employee is never
                                // the owner.
                                if (!string.IsNullOrEmpty(OdgSelected.IdDipendente) && OdgSelected.IdDipendente.Equals(idDip))
                                {
                                    OdgSelected.OdgProprietario = true;
                                }
                                else
                                {
                                    OdgSelected.OdgProprietario = false;
                                }
                                //se l'odg ha timbrature per entrata e per uscita diventa verde 
                                if (OdgSelected.CountTimbraturaEntrata > 0 && OdgSelected.CountTimbraturaUscita > 0)
                                {
                                    // There is no else branch, so an order missing either stamp
                                    // keeps whatever ColorOdg it already had.
                                    OdgSelected.ColorOdg = Color.Green;
                                }
                            }
                        }

                    }
                    else
                    {
                        // This value is provisional and is overwritten after filtering.
                        IsEmpty = true;
                    }

                    // Created lazily on the first non-cancelled item, so it stays null when temp
                    // is empty or holds only cancelled orders.
                    List<OrdineDelGiorno> odgAttivi = null;
                    if (GeneralUtil.IsFilledList(temp))
                    {
                        foreach (OrdineDelGiorno item in temp)
                        {
                            if (item.FlAnnullato)
                            {
                                continue;
                            }
                            else
                            {
                                if (odgAttivi == null)
                                {
                                    odgAttivi = new List<OrdineDelGiorno>();
                                }

                                // With automatic shift change every non-cancelled order is kept;
                                // otherwise only orders whose IdDipendente equals this view
                                // model's IdDipendente are kept, and a null order employee is
                                // excluded.
                                if (Pagina != null && Pagina.FlCambioTurnoAutomatico)
                                {
                                    odgAttivi.Add(item);
                                }
                                else
                                {
                                    if (item.IdDipendente != null && item.IdDipendente.Equals(IdDipendente))
                                    {
                                        odgAttivi.Add(item);
                                    }
                                }

                            }
                        }
                    }

                    LstODGTimbrature = odgAttivi;
                    // Emptiness is judged on the filtered list: three fetched orders that are all
                    // cancelled give IsEmpty true even though the earlier branch set it false.
                    IsEmpty = !GeneralUtil.IsFilledList(odgAttivi);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LstODGTimbrature)));
                }
                catch (Exception excep)
                {
                    // An exception from the service or the decoration stops the refresh before the
                    // assignment above, so the published list keeps its previous value.
                    ErrorHelper.ManageError(excep);
                }
                finally
                {
                    // Runs after an error as well, so the loading indicator is cleared on every
                    // path.
                    IsLoading = false;
                }
            });

            // Uses the same decoration as RefreshCommand, but with no single-item navigation and
            // no filtering, so cancelled orders and other employees' orders stay in the list.
            RefreshRimandaCommand = new Command(async () =>
            {
                try
                {
                    IsLoading = true;

                    var service = new RestService(false);

                    List<OrdineDelGiorno> temp = null;
                    // Without NumeroServizio nothing is fetched: temp stays null, IsEmpty becomes
                    // true and LstODGTimbratureRimanda is set to null.
                    if (!string.IsNullOrEmpty(NumeroServizio))
                    {
                        temp = await service.FindOdgNonGestiti(NumeroServizio);
                    }

                    if (temp != null && temp.Count > 0)
                    {
                        IsEmpty = false;
                        for (var i = 0; i < temp.Count; i++)
                        {
                            var OdgSelected = temp.ElementAt(i);
                            OdgSelected.AlertColor = i % 2 == 0 ? Color.Green : Color.Blue;


                            if (OdgSelected.DtLettura == null || (OdgSelected.DtLettura.HasValue && DateTime.Compare(OdgSelected.DtLettura.Value, new DateTime(1, 1, 1)) == 0))
                            {
                                OdgSelected.FontAttributes = FontAttributes.Bold;
                            }
                            else if (OdgSelected.DtLettura.HasValue)
                            {
                                OdgSelected.FontAttributes = FontAttributes.None;
                            }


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

                            if (!string.IsNullOrEmpty(OdgSelected.IdDipendente) && OdgSelected.IdDipendente.Equals(idDip))
                            {
                                OdgSelected.OdgProprietario = true;
                            }
                            else
                            {
                                OdgSelected.OdgProprietario = false;
                            }
                            //se l'odg ha timbrature per entrata e per uscita diventa verde 
                            if (OdgSelected.CountTimbraturaEntrata > 0 && OdgSelected.CountTimbraturaUscita > 0)
                            {
                                OdgSelected.ColorOdg = Color.Green;
                            }
                        }
                    }
                    else
                    {
                        IsEmpty = true;
                    }

                    // Assigned even when null or empty, replacing any previous list.
                    LstODGTimbratureRimanda = temp;


                }
                catch (Exception excep)
                {
                    ErrorHelper.ManageError(excep);
                }
                finally
                {
                    IsLoading = false;
                }
            });
        }

        /// <summary>
        /// Copies the OPE1 enablement from the saved settings onto the page, where visibility and
        /// FlAbilitaExtra both take its FlAbilitato. Nothing happens while Pagina is null or the
        /// settings have no functions, and if several rows match, the last one wins.
        /// </summary>
        private void setAbilitazioni()
        {
            var settings = UserPreferences.LoadSettings();
            if (Pagina != null && settings != null && settings.LstFunzioni != null && settings.LstFunzioni.Count > 0)
            {
                foreach (var row in settings.LstFunzioni)
                {
                    if (row.TipoAbilitazione.Codice.Equals(CacheConstants.OPE1))
                    {
                        Pagina.IsVisible = row.FlAbilitato;
                        Pagina.FlAbilitaExtra = row.FlAbilitato;
                    }
                }

            }
        }

        /// <summary>
        /// Selects the order and pushes a detail page chosen by its stamp counts. No entry gives
        /// DettaglioQuasato opened with true, an entry without an exit gives
        /// DettaglioQuasatoEditabile, and both stamps give DettaglioQuasato with false. For given
        /// counts the three conditions do not overlap.
        /// </summary>
        private async void setDettaglioOdg(OrdineDelGiorno Odg)
        {


            // Set before the null check, so SelectedItem is updated even when Odg is null.
            SelectedItem = Odg;
            if (Odg != null && Pagina != null)
            {
                if (Odg.CountTimbraturaEntrata == 0)
                {
                    var dettODG = new DettaglioQuasato(Odg, true);
                    await Pagina.Navigation.PushAsync(dettODG);
                }
                //se rientro posso timbrare l'uscita
                if (Odg.CountTimbraturaEntrata > 0 && Odg.CountTimbraturaUscita == 0)
                {
                    var dettODG = new DettaglioQuasatoEditabile(Odg);
                    await Pagina.Navigation.PushAsync(dettODG);
                }
                // odg con timbrature faccio vedere fine
                if (Odg.CountTimbraturaEntrata > 0 && Odg.CountTimbraturaUscita > 0)
                {
                    var dettODG = new DettaglioQuasato(Odg, false);
                    await Pagina.Navigation.PushAsync(dettODG);
                }
            }

        }
    }
}
