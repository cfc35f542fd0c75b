/*
 * Builds a launcher list from saved settings each time the page appears, and swaps the app's root
 * page when an entry is picked. OnAppearing scans the enabled functions for two configuration
 * codes and adds up to two menu entries. The selection handler matches an entry by its display
 * text, replaces Application.Current.MainPage with that product's main page, and stores the
 * product as the last one used. The labels created in OnAppearing must match the strings compared
 * in LstLauncher_ItemSelected.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteAppCross.Quasato.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.Core.View
{
    public partial class LauncherPage : BaseContent
    {
        public LauncherPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Both flags start false, so a code missing from the settings leaves its entry out of
            // the list.
            Boolean flQuasato              = false;
            Boolean flDipendeenteApp   = false;
            HashSet<MenuHome> lstMenu = new HashSet<MenuHome>();

            WrapperConfigurazioneApp conf = UserPreferences.LoadSettings();
            if (conf != null && conf.LstFunzioni != null && conf.LstFunzioni.Count > 0)
            {
                foreach (AbilitaFunzione abilitaFunzione in conf.LstFunzioni)
                {
                    // Each match overwrites the flag, so if a code appears more than once, its
                    // last occurrence decides.
                    if (abilitaFunzione.TipoAbilitazione.Codice.Equals(CacheConstants.CONFPAI))
                    {
                        flQuasato = abilitaFunzione.FlAbilitato;
                    }

                    if(abilitaFunzione.TipoAbilitazione.Codice.Equals(CacheConstants.CONFDIP))
                    {
                        flDipendeenteApp = abilitaFunzione.FlAbilitato;
                    }

                }
                if (flDipendeenteApp)
                {
                    MenuHome menuItemDipendenteApp = new MenuHome("my-epw-logo-inverse", "Dipendente App", Color.Black, 0);
                    lstMenu.Add(menuItemDipendenteApp);
                }
                if (flQuasato)
                {
                    MenuHome menuItemQuasato = new MenuHome("my-quasato-app-inverse", "QUASATO App", Color.Black, 0);
                    lstMenu.Add(menuItemQuasato);
                }

                // ItemsSource is only assigned when the settings hold at least one function;
                // otherwise the list keeps its previous source.
                lstLauncher.ItemsSource = lstMenu;
            }
        }

        private void LstLauncher_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The type check also skips the second event, which fires when SelectedItem is reset
            // to null at the end of this handler.
            if(e.SelectedItem is MenuHome item)
            {
                // Entries are routed by label text, so these strings must stay identical to the
                // ones passed to MenuHome in OnAppearing.
                if (item.Menu.Equals("QUASATO App"))
                {
                    Application.Current.MainPage = new MainPageQuasato(true);
                    UserPreferences.SaveUltimoProdottoUsato(CacheConstants.PAIAPP);
                }
                if (item.Menu.Equals("Dipendente App"))
                {
                    Application.Current.MainPage = new DipendenteAppCross.DipendenteApp.View.MainPage(true);
                    UserPreferences.SaveUltimoProdottoUsato(CacheConstants.DIPAPP);
                }
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
