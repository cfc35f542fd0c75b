/*
 * Page whose constructor loads the stored selected employee id into viewModel and then runs its
 * RefreshCommand. Any exception during this setup goes to ManageError.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DipendenteAppCross.DipendenteApp.ViewModels;
using DipendenteAppCross.Core.View;
using System.Net.Http;
using Newtonsoft.Json;
using DipendenteAppCross.Core.Utility;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Anagrafica : Core.View.BaseContent
    {

        public Anagrafica()
        {
            try
            {
                InitializeComponent();
                // The id is set before RefreshCommand runs, so the refresh uses the stored
                // selection.
                viewModel.IdDipendente = UserPreferences.LoadUserSelected();
                viewModel.RefreshCommand.Execute(null);
            }
            catch (Exception e)
            {
                // The exception is handled here, so the constructor does not rethrow it.
                e.ManageError();
            }
        }


        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }
    }
}
