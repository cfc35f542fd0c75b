/*
 * Shows an employee's personal documents for a chosen year. Setup stores the saved employee id and
 * the year list in the view model, selects the current date and refreshes the list. A year change
 * reloads the list from January 1 of that year. Tapping a document builds a download URL from the
 * configured endpoint and opens it. Both constructors remove the back button, unless the first one
 * is passed true.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentiPersonali : BaseContent
    {
        /// <summary>
        /// Holds the current year followed by the ten years before it, newest first, so picker
        /// indices map straight onto years.
        /// </summary>
        private List<int> listaAnni = new List<int>();

        public DocumentiPersonali(bool viewToolbarItem)
        {
            InitializeComponent();
            if (!viewToolbarItem)
            {
                ToolbarItems.Remove(indietro);
            }
            initInterface();
        }

        public DocumentiPersonali()
        {
            InitializeComponent();
            ToolbarItems.Remove(indietro);
            initInterface();
        }

        private void initInterface()
        {
            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            var yearNow = DateTime.Now.ToLocalTime();
            int lastYear = int.Parse(yearNow.Year.ToString());
            listaAnni.Add(lastYear);
            // Ten steps back: in 2024 the list runs 2024, 2023, down to 2014.
            for (int i = 10; i > 0; i--)
            {
                lastYear = lastYear - 1;
                listaAnni.Add(lastYear);
            }
            viewModel.ListaAnni = listaAnni;
            viewModel.selected = yearNow;
            viewModel.RefreshCommand.Execute(null);
            yearPicker.SelectedItem = listaAnni[0];
        }

        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            string Url = "";

            var doc = e.SelectedItem as Models.DocumentoPersonale;
            if (doc != null)
            {
                var app = UserPreferences.LoadConfigurazioneApp();
                if (app != null && !string.IsNullOrEmpty(app.EndPoint))
                {
                    var subString = app.EndPoint.Split('/');
                    Url = subString[0] + "/" + subString[1] + "/" + subString[2] + "/" + subString[3] +
                          "/reporting/download?id=";
                    var restService = new Core.Services.RestService(false);
                    var result = await restService.FindDocumentoByIdPubblicazione(doc.Id, doc.TipoDocAmm);
                    if (result != null) Url += result.Id;
                }
                // Url stays empty when no configuration or endpoint is stored, so nothing is
                // opened.
                if (!string.IsNullOrEmpty(Url))
                    Device.OpenUri(new Uri(Url));
            }

            ((ListView)sender).SelectedItem = null;
        }

        private void YearPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            int anno = listaAnni[(sender as Picker).SelectedIndex];
            // Day and month are both 1, so parsing gives the same date whether the culture puts
            // day or month first.
            string dataStr = "01/01/" + anno.ToString();
            viewModel.selected = DateTime.Parse(dataStr);
            viewModel.RefreshCommand.Execute(null);
        }

        private void indietro_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
