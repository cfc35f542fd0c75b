/*
 * Settings page that shows the app version and version code from a platform service and lets the
 * user choose among the subjects associated with the saved user. The constructor fills the picker
 * with the highest Id first and preselects the first active subject, or else the first item. Each
 * selection change saves the chosen employee id and badge number, requests configuration settings
 * for that employee, and shows its company name in the master page.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DipendenteAppCross.Core.Interface;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DipendenteAppCross.DipendenteApp;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.DipendenteApp.View;

namespace DipendenteAppCross.Core.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Impostazioni : BaseContent
    {
        public Impostazioni()
        {
            InitializeComponent();

            LblVersionApp.Text = DependencyService.Get<IInformationApp>().GetVersionApp();
            LblVersionCode.Text = DependencyService.Get<IInformationApp>().GetVersionCode();

            User user = UserPreferences.LoadUserInformation();
            if (user != null && GeneralUtil.IsFilledList(user.LstSoggetti))
            {
                // Sorted by descending Id, so with Ids 3, 7, 5 the picker lists 7, 5, 3 and index
                // 0 holds Id 7.
                List<SoggettoAssociato> lstSoggetti = user.LstSoggetti.OrderByDescending(o => o.Id).ToList();
                SoggettoAssociatoPicker.ItemsSource = lstSoggetti;
                if (SoggettoAssociatoPicker.ItemsSource != null)
                {
                    // Stays true only when no subject has FlAttivo set; the first active subject
                    // found is selected and the loop stops.
                    bool defaultSelection = true;
                    foreach (var item in SoggettoAssociatoPicker.ItemsSource)
                    {
                        SoggettoAssociato itemSel = (SoggettoAssociato)item;
                        if (itemSel.FlAttivo)
                        {
                            defaultSelection = false;
                            SoggettoAssociatoPicker.SelectedIndex = SoggettoAssociatoPicker.ItemsSource.IndexOf(item);
                            break;
                        }
                    }

                    if (defaultSelection)
                    {
                        SoggettoAssociatoPicker.SelectedIndex = 0;
                    }
                }
            }
        }

        private void SoggettoAssociatoPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = (Picker)sender;
            // The as-cast yields null when nothing is selected, so then no preference is saved.
            SoggettoAssociato selAssociato = picker.SelectedItem as SoggettoAssociato;
            if (selAssociato != null)
            {
                UserPreferences.SaveUserSelected(selAssociato.IdDipendente);
                UserPreferences.SaveNumBadgeSelected(selAssociato.NumBadge);
                new Services.RestService(false).ConfigurationSettings(selAssociato.IdDipendente);
                // Relies on the main page being a MasterDetailPage whose Master is a MasterPage;
                // otherwise these casts give null.
                MasterDetailPage mPage = Application.Current.MainPage as MasterDetailPage;
                MasterPage masterPage = mPage.Master as MasterPage;
                masterPage.SetTextAzienda(selAssociato.NomeAzienda);
            }
        }
    }
}
