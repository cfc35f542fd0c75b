/*
 * A Xamarin.Forms page whose button handler copies the picked date and the stored selected user
 * into the view model, then executes its refresh command with a null parameter.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.DipendenteApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoTimbrature : ContentPage
    {
        public RiepilogoTimbrature()
        {
            InitializeComponent();          
        }

        void IconButton_Clicked(object sender, EventArgs e)
		{
            viewModel.DtTimbratura = pickerDataRiepilogo.Date;
            viewModel.IdDipendente = UserPreferences.LoadUserSelected();
			viewModel.RefreshCommand.Execute(null);
		}
    }
}
