/*
 * Code-behind for a page that takes a service number from its constructor. On save it sends that
 * number, the two picked times, the note and the stored selected user to RestService.SaveOdgExtra.
 * It then shows the server's message and pops the page. Cancelling only pops the page.
 */
using System;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.Quasato.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOdgExtra : BaseContent
    {
        public string NumeroServizio { get; set; }

        public AddOdgExtra(string NumeroServizio)
        {
            InitializeComponent();
            this.NumeroServizio = NumeroServizio;
        }

        private async void SaveOdgExtra_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Times are formatted as hours and minutes, so 8:05 becomes 08:05; the colon must
                // be escaped in a custom TimeSpan format.
                GeneralResult result = await new RestService(false).SaveOdgExtra(NumeroServizio, timeInizio.Time.ToString(@"hh\:mm"),
                    timeFine.Time.ToString(@"hh\:mm"), note.Text, UserPreferences.LoadUserSelected());
                // A null result leaves the page open and shows no message.
                if (result != null)
                {
                    await DisplayAlert(Properties.Resources.AlertTitleInfo, result.Message, "OK");
                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ManageError(ex);
            }
        }

        private async void Annulla_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
