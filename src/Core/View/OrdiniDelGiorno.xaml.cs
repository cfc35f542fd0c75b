/*
 * Hosts a page that lists agenda orders for one employee over a date range and opens the detail
 * page of the order the user taps. Each constructor reads the feature switches into the view
 * model, picks the start and end dates, and then calls initInterface, which copies the picker
 * values, employee and description filter into the view model and hands it the list control. The
 * date handlers keep the range ordered and save it to user preferences. The sort switch and row
 * selection drive reloads and navigation through the view model and a REST call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Xamarin.Forms;

using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.Quasato.Models;
using DipendenteAppCross.View;
using DipendenteAppCross.Core.ViewModels;

namespace DipendenteAppCross.Core.View
{
	public partial class OrdiniDelGiorno : BaseContent
    {
        public bool isVisible = false;
   
        /// <summary>
        /// Restores the last saved date range; the back toolbar item is always removed on this
        /// path.
        /// </summary>
        public OrdiniDelGiorno()
        {
            InitializeComponent();
            
            // Must run before the dates are set, since it fills view model flags that later steps
            // depend on.
            SetAbilitazioni();
            ToolbarItems.Remove(indietro);
            viewModel.DtInizio = Convert.ToDateTime(UserPreferences.LoadDataInizio());
            viewModel.DtFine = Convert.ToDateTime(UserPreferences.LoadDataFine());
            dtInizioPicker.Date = Convert.ToDateTime(UserPreferences.LoadDataInizio());
            dtFinePicker.Date = Convert.ToDateTime(UserPreferences.LoadDataFine());

            initInterface();
        }

        /// <summary>
        /// Keeps the back toolbar item only when viewToolbarItem is true, and takes its dates from
        /// the notification when it carries them.
        /// </summary>
        public OrdiniDelGiorno(bool viewToolbarItem, RichiestaNotifica r)
        {
            InitializeComponent();
            SetAbilitazioni();

            if (!viewToolbarItem)
            {
                ToolbarItems.Remove(indietro);
            }

            // Checks in order of precedence: with the OPE21 flag on and a payroll date present,
            // both ends become that one day. Without the flag, the notification's own start and
            // end are used, but only if both are present. Otherwise it falls back to the saved
            // preferences.
            if (viewModel.FlCaricaOdgByDtPaghe && r != null && r.DtPagheOdgString != null)
            {
                viewModel.DtInizio = Convert.ToDateTime(DateTime.Parse(r.DtPagheOdgString));
                viewModel.DtFine = Convert.ToDateTime(DateTime.Parse(r.DtPagheOdgString));
                dtInizioPicker.Date = Convert.ToDateTime(DateTime.Parse(r.DtPagheOdgString));
                dtFinePicker.Date = Convert.ToDateTime(DateTime.Parse(r.DtPagheOdgString));

            }
            else if (r != null && r.DtInizioOdgString != null && r.DtFineOdgString != null)
            {

                viewModel.DtInizio = Convert.ToDateTime(DateTime.Parse(r.DtInizioOdgString));
                viewModel.DtFine = Convert.ToDateTime(DateTime.Parse(r.DtFineOdgString));
                dtInizioPicker.Date = Convert.ToDateTime(DateTime.Parse(r.DtInizioOdgString));
                dtFinePicker.Date = Convert.ToDateTime(DateTime.Parse(r.DtFineOdgString));
            } else
            {
                viewModel.DtInizio = Convert.ToDateTime(UserPreferences.LoadDataInizio());
                viewModel.DtFine = Convert.ToDateTime(UserPreferences.LoadDataFine());
                dtInizioPicker.Date = Convert.ToDateTime(UserPreferences.LoadDataInizio());
                dtFinePicker.Date = Convert.ToDateTime(UserPreferences.LoadDataFine());
            }
            initInterface();
        }

        /// <summary>
        /// The view model ends up with the pickers' dates, so the pickers are the final source of
        /// the range.
        /// </summary>
        void initInterface()
        {
            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            viewModel.DtFine = dtFinePicker.Date;
            viewModel.DtInizio = dtInizioPicker.Date;
            viewModel.DescrizioneOdg = entryDescrizioneOdg.Text;
            btnOrdinamento.IsToggled = true;

            viewModel.listView = lstODG;
        }

        /// <summary>
        /// Reads the saved settings and copies only the OPE10 and OPE21 switches into the view
        /// model. It leaves the defaults in place when there are no settings or the list is empty.
        /// If a code appears more than once, the last matching entry wins.
        /// </summary>
        private void SetAbilitazioni()
        {
            WrapperConfigurazioneApp set = UserPreferences.LoadSettings();
            if(set!=null)
            {
                if (set.LstFunzioni != null && set.LstFunzioni.Count > 0)
                {                
                    foreach (AbilitaFunzione fun in set.LstFunzioni)
                    {
                        if (fun.TipoAbilitazione.Codice.Equals(CacheConstants.OPE10))
                        {
                            if (viewModel != null)
                            {
                                viewModel.FlVisualizzaAnnullati = fun.FlAbilitato;
                            }
                        }
                        if (fun.TipoAbilitazione.Codice.Equals(CacheConstants.OPE21))
                        {
                            if (viewModel != null)
                            {
                                viewModel.FlCaricaOdgByDtPaghe = fun.FlAbilitato;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the new start date, and pushes the end date forward when the range would invert.
        /// For example, with the end on the 5th, choosing a start on the 10th moves the end to the
        /// 10th.
        /// </summary>
        void Handle_DateInizioSelected(object sender, DateChangedEventArgs e)
        {
            viewModel.DtInizio = dtInizioPicker.Date;
            UserPreferences.SaveDataInizio(dtInizioPicker.Date);
            if (DateTime.Compare(viewModel.DtInizio, viewModel.DtFine) > 0)
            {
                dtFinePicker.Date = dtInizioPicker.Date;
                UserPreferences.SaveDataFine(dtInizioPicker.Date);
            }
        }

        /// <summary>
        /// If the chosen end falls before the start, the end is reset to the start date. Setting
        /// the end on the 3rd with the start on the 7th leaves both on the 7th.
        /// </summary>
        void Handle_DateFineSelected(object sender, DateChangedEventArgs e)
        {
            viewModel.DtFine = dtFinePicker.Date;
            UserPreferences.SaveDataFine(dtFinePicker.Date);
            if (DateTime.Compare(viewModel.DtInizio, viewModel.DtFine) > 0)
            {
                dtFinePicker.Date = dtInizioPicker.Date;
                UserPreferences.SaveDataFine(dtInizioPicker.Date);
            }
        }

        /// <summary>
        /// Loads the tapped order's activities before opening its detail page. An empty or missing
        /// result leaves the order's existing activity list as it was.
        /// </summary>
        async void lstODG_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            OrdineDelGiorno Odg = e.SelectedItem as OrdineDelGiorno;
            viewModel.SelectedItem = Odg;

            // A null selection, such as the one produced when the selection is cleared below,
            // skips loading and navigation.
            if (Odg != null)
            {
                List<AttivitaOdgMobile> LstOdgAtt = await new RestService(false).FindAttivitaByIdOdg(Odg.IdOrdineGiorno);
                if (GeneralUtil.IsFilledList(LstOdgAtt))
                {
                    Odg.LstAttivita = new System.Collections.ObjectModel.ObservableCollection<AttivitaOdgMobile>(LstOdgAtt);
                }                

                OrdineGiornoDettaglio dettODG = new OrdineGiornoDettaglio(Odg);
                await Navigation.PushAsync(dettODG);                
            }
            
            ((ListView)sender).SelectedItem = null;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Clears the saved date range before the default back handling runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            UserPreferences.DeleteDate();
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Shows the advanced search panel and hides its button, or does the reverse, so exactly
        /// one of the two is visible.
        /// </summary>
        void ButtonRicercaAvanzata_Clicked(object sender, EventArgs e)
        {
            if (!(stkRicercaAvanzata.IsVisible))
            {
                stkRicercaAvanzata.IsVisible = true;
                btnRicAvanzata.IsVisible = false;
            }
            else
            {
                stkRicercaAvanzata.IsVisible = false;
                btnRicAvanzata.IsVisible = true;
            }
        }

        /// <summary>
        /// On, the list is sorted by the agenda-order date field; off, the sort field is cleared.
        /// Either way the data is reloaded.
        /// </summary>
        void btnOrdinamento_Toggled(object sender, ToggledEventArgs e)
        {
            var sw = sender as Xamarin.Forms.Switch;
            if (sw != null && sw.IsToggled)
            {
                viewModel.SortingField = "getDtOrdineGiorno";
                viewModel.RefreshCommand.Execute(null);
            }
            else
            {
                viewModel.SortingField = null;
                viewModel.RefreshCommand.Execute(null);
            }            
        }

        /// <summary>
        /// Closes the page by popping it from the modal stack, which matches the constructor that
        /// keeps this button.
        /// </summary>
        void indietro_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }        
    }
}
