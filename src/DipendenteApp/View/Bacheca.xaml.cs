/*
 * Lists board documents for the employee saved in user preferences, loading them through the view
 * model's refresh command when the page is built. Selecting a document looks up its download id
 * through the REST service and opens the resulting URL outside the app. The back toolbar item
 * closes the page by popping the modal stack.
 */
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.ViewModels;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.DipendenteApp.ViewModels;
using Plugin.Iconize;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Bacheca : Core.View.BaseContent
    {
        /// <summary>
        /// The back toolbar item stays only when viewToolbarItem is true.
        /// </summary>
        public Bacheca(bool viewToolbarItem)
        {
            InitializeComponent();
            if (!viewToolbarItem)
                ToolbarItems.Remove(indietro);
            initInterface();
        }

        public Bacheca()
        {
            InitializeComponent();
            ToolbarItems.Remove(indietro);
            initInterface();
        }

        private void initInterface()
        {
            // The employee id must be set before refreshing so the command loads that employee's
            // items.
            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
            viewModel.RefreshCommand.Execute(null);
        }

        private async void LstBacheca_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            string Url = "";
            Documento doc = e.SelectedItem as Documento;
            if (doc != null) {
                ConfigurazioneApp app = UserPreferences.LoadConfigurazioneApp();
                if (app != null && !string.IsNullOrEmpty(app.EndPoint)) {
                    string[] subString = app.EndPoint.Split('/');
                    Url = subString[0] + "/" + subString[1] + "/" + subString[2] + "/" + subString[3] + "/reporting/download?id=";
                    RestService restService = new RestService(false);
                    JsonResult result = await restService.FindDocumentoByIdPubblicazione(doc.IdPubblicazione,4);
                    if (result != null) {
                        // With a null Id the URL ends at "id=" and is still opened.
                        Url += result.Id?.ToString();
                    }
                }
                // Url stays empty only when no configuration or endpoint is stored.
                if (!string.IsNullOrEmpty(Url))
                    Device.OpenUri(new Uri(Url));
            }
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }

        private void indietro_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
