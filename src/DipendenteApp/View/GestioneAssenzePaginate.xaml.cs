/*
 * Shows the selected employee's absence requests through a paged view model; choosing a request or
 * pressing add fetches absence types from the REST service and opens the edit page. On each
 * appearance, paging is reset and loading restarts.
 */
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.Properties;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DipendenteAppCross.Core.View;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestioneAssenzePaginate : BaseContent
    {
        public GestioneAssenzePaginate()
        {
            InitializeComponent();

            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
        }

        async void LstAssenze_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            WrapperRichiestaAssenza w = e.SelectedItem as WrapperRichiestaAssenza;
            List<Assenza> LstAssenze = await new RestService(false).FindTipoAssenze();
            // The null case comes from clearing the selection below; otherwise the request's
            // number is appended to the page title.
            if (w != null)
                  await Navigation.PushAsync(new AddAssenza(w,LstAssenze,Properties.Resources.TitleRichiestaAssenza1 + w.Numero.ToString()));
        

            ((ListView)sender).SelectedItem = null;
        }

        async void Add_Assenza_Clicked(object sender, EventArgs e)
        {
            List<Assenza> LstAssenze = await new RestService(false).FindTipoAssenze();
            // No existing request is passed, and the second title is used.
            await Navigation.PushAsync(new AddAssenza(null,LstAssenze,Properties.Resources.TitleRichiestaAssenza2));
           
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Read again on each appearance so a change of employee takes effect.
            this.viewModel.IdDipendente= UserPreferences.LoadUserSelected();
            // Zeroing Counter and lstTemp before running the command makes loading start over
            // instead of continuing from earlier paging state.
            this.viewModel.Counter = 0;
            this.viewModel.lstTemp = null;
            this.viewModel.LoadMoreItemsCommand.Execute(null);
            this.viewModel.IsLoading = true;
          
        }
    }
}
