/*
 * A Xamarin.Forms page for entering a new absence request or showing an existing one read-only.
 * The constructor picks the mode from the wrapper argument: with null it leaves the fields
 * editable and hides delete; otherwise it fills and locks the fields, hides save, and shows delete
 * only for a negative CodiceCondizione. Save checks dates, type and hours, builds a
 * RichiestaAssenza and posts it through RestService. Delete sends the stored wrapper to cancel it.
 * After either call succeeds, an alert is shown and the page is popped.
 */
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.Properties;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddAssenza
    {
        /// <summary>
        /// Null when creating a new request; otherwise the request shown, which
        /// EliminaAssenza_Clicked sends back for cancellation.
        /// </summary>
        private WrapperRichiestaAssenza selectedAssenza;

        /// <summary>
        /// LstAssenze feeds the type picker in both modes; Title sets the page title.
        /// </summary>
        public AddAssenza(WrapperRichiestaAssenza w, List<Assenza> LstAssenze, String Title)
        {
            InitializeComponent();
            base.Title = Title;
            selectedAssenza = w;
            // Controllo se è nuova richiesta assenza oppure no
            tipoAssenzaPicker.ItemsSource = LstAssenze;

            if (w != null) // sto visualizzando una assenza esistente
            {
                saveAssenza.IsVisible = false;
                eliminaAssenza.IsVisible = false;
                tipoAssenzaPicker.ItemsSource = LstAssenze;
                tipoAssenzaPicker.SelectedItem = w.TipoAssenza;
                tipoAssenzaPicker.IsEnabled = false;
                dtInizio.IsEnabled = false;
                dtFine.IsEnabled = false;
                note.IsEnabled = false;

                if (tipoAssenzaPicker.ItemsSource != null && tipoAssenzaPicker.ItemsSource.Count > 0)
                {
                    foreach (Assenza x in tipoAssenzaPicker.ItemsSource)
                    {
                        if (x.Id == w.TipoAssenza.Id)
                        {
                            tipoAssenzaPicker.SelectedIndex = tipoAssenzaPicker.ItemsSource.IndexOf(x);
                            break;
                        }
                    }

                    tipoAssenzaPicker.SelectedIndex = tipoAssenzaPicker.ItemsSource.IndexOf(w.TipoAssenza);
                    // DataInizio and DataFine must hold values here, since .Value throws
                    // InvalidOperationException on null.
                    dtInizio.Date = w.DataInizio.Value;
                    dtFine.Date = w.DataFine.Value;
                    note.Text = w.Nota;

                    // Hourly types (FlOre) show the time pickers, locked like the other fields.
                    if (w.TipoAssenza.FlOre)
                    {
                        stackOre.IsVisible = true;
                        timeInizio.IsEnabled = false;
                        // HhInizio is parsed as a DateTime and only its time part kept; "09:30:00"
                        // gives 09:30. A string DateTime.Parse cannot read throws FormatException.
                        DateTime dateinizioore = DateTime.Parse(w.HhInizio);
                        timeInizio.Time = dateinizioore.TimeOfDay;

                        timeFine.IsEnabled = false;
                        DateTime datefineore = DateTime.Parse(w.HhFine);
                        timeFine.Time = datefineore.TimeOfDay;
                    }
                }
                else
                {
                    //no assenze
                }

                // A negative CodiceCondizione is the one case where a shown request can be
                // deleted.
                if (w.CodiceCondizione < 0)
                {
                    eliminaAssenza.IsVisible = true;
                }
            }
            else
            {
                eliminaAssenza.IsVisible = false;
            }
        }

        private void TipoAssenzaPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;

            // Items are cast to Assenza; no selection hides the hours section.
            if (picker.SelectedItem != null && ((Assenza)picker.SelectedItem).FlOre)
            {
                stackOre.IsVisible = true;
            }
            else
            {
                stackOre.IsVisible = false;
            }
        }

        /// <summary>
        /// Loads absence types from the service and replaces the picker items.
        /// </summary>
        private async void FindTipiAssenza()
        {
            List<Assenza> LstAssenze = await new RestService(false).FindTipoAssenze();
            tipoAssenzaPicker.ItemsSource = LstAssenze;
        }

        private async void SaveAssenza_Clicked(object sender, EventArgs e)
        {
            // A result of zero or more means the end date is on or after the start, so a
            // single-day absence passes.
            int val = DateTime.Compare(dtFine.Date, dtInizio.Date);

            if (val >= 0)
            {
                if (tipoAssenzaPicker.SelectedItem != null)
                {
                    // Hourly types need an end time strictly after the start time, compared as
                    // times of day even when the dates differ; 09:00 to 09:00 is rejected.
                    if (!((Assenza)tipoAssenzaPicker.SelectedItem).FlOre || (((Assenza)tipoAssenzaPicker.SelectedItem).FlOre && timeFine.Time > timeInizio.Time))
                    {
                        RichiestaAssenza RichiestaAssenza = new RichiestaAssenza();
                        string IdDipendente = UserPreferences.LoadUserSelected();

                        RichiestaAssenza.IdDipendenteRichiedente = IdDipendente;
                        RichiestaAssenza.DataInizio = dtInizio.Date;
                        RichiestaAssenza.DataFine = dtFine.Date;
                        // Hours start as null so non-hourly requests send none.
                        RichiestaAssenza.HhInizio = null;
                        RichiestaAssenza.HhFine = null;

                        if(((Assenza)tipoAssenzaPicker.SelectedItem).FlOre)
                        {
                            // Convert.ToString on a TimeSpan gives the "hh:mm:ss" form, e.g. 14:30
                            // becomes "14:30:00", which the constructor parses back when viewing.
                            RichiestaAssenza.HhInizio = Convert.ToString(timeInizio.Time);
                            RichiestaAssenza.HhFine = Convert.ToString(timeFine.Time);
                        }

                        RichiestaAssenza.Nota = note.Text;
                        RichiestaAssenza.IdTipoAssenza = ((Assenza)tipoAssenzaPicker.SelectedItem).Id;

                        try
                        {
                            GeneralResult result = await new RestService(false).SaveRichiestaAssenza(RichiestaAssenza);

                            // A null result shows nothing and leaves the page open.
                            if (result != null)
                            {
                                // The resource string goes in as the message and result.Message as
                                // the title, so the alert shows the server text as its title.
                                await ShowAlertAndAction(Properties.Resources.AlertRichiestaCompletata, result.Message, "Ok", async () =>
                                {
                                    await Navigation.PopAsync();
                                }
                                                       );
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors from the service go to ErrorHelper and the page stays open
                            // for another try.
                            ErrorHelper.ManageError(ex);
                        }
                    }
                    else
                    {
                        // Validation alerts go through the application's main page, not this page.
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertControlloOrario, "OK");
                    }
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertSelezTipoAss, "OK");
                }
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Properties.Resources.AlertTitleAttenzione, Properties.Resources.AlertControllaDate, "OK");
            }
        }

        private async void EliminaAssenza_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The constructor leaves this button visible only for an existing request with a
                // negative CodiceCondizione.
                GeneralResult result = await new RestService(false).AnnullaNuovaRichiestaAssenza(selectedAssenza);

                if (result != null)
                {
                    await ShowAlertAndActionElimina(Properties.Resources.AlertRichiestaEliminata, result.Message, "Ok", async () =>
                    {
                        await Navigation.PopAsync();
                    }
                                            );
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ManageError(ex);
            }
        }

        void Handle_DateInizioSelected(object sender, DateChangedEventArgs e)
        {
            // If the new start falls after the end, the end moves to match: start set to the 10th
            // with end on the 8th makes the end the 10th.
            int val = DateTime.Compare(dtInizio.Date, dtFine.Date);

            if(val > 0)
            {
                dtFine.Date = dtInizio.Date;
            }
        }

        void Handle_DateFineSelected(object sender, DateChangedEventArgs e)
        {
            // Picking an end before the start resets it to the start date, so the range is never
            // reversed.
            int val = DateTime.Compare(dtInizio.Date, dtFine.Date);

            if (val > 0)
            {
                dtFine.Date = dtInizio.Date;
            }
        }

        private async Task ShowAlertAndAction(string message, string title, string buttonText, Action afterHideCallback)
        {
            await DisplayAlert(title, message, buttonText);
            // The async lambda callers pass becomes an async void Action, so Invoke returns
            // without waiting for PopAsync to finish.
            afterHideCallback?.Invoke();
        }

        private async Task ShowAlertAndActionElimina(string message, string title, string buttonText, Action afterHideCallback)
        {
            // Same as ShowAlertAndAction: the alert is awaited first, so the callback runs only
            // after it is dismissed.
            await DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }
    }
}
