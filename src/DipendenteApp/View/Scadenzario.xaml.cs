/*
 * Builds a menu of up to seven deadline categories and binds it to the menuScadenzario list, with
 * each entry kept only if its flag is still true after setAbilitazioni applies the settings loaded
 * from UserPreferences. The constructor calls setAbilitazioni before building the list, because
 * the flags start out true and would otherwise show every category. Tapping an entry runs
 * MenuScadenzario_ItemSelected. It maps the entry's label back to a short type code and pushes a
 * ScadenzarioDettaglio page. That page gets the code, title, icon, colour and the value from
 * UserPreferences.LoadUserSelected.
 */
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.View;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Scadenzario : BaseContent
    {
        /// <summary>
        /// All seven flags default to true, so a category with no matching code in the loaded
        /// settings stays in the menu; only an explicit FlAbilitato of false hides it.
        /// </summary>
        private bool FlScadDecreti = true;
        private bool FlScadEserc = true;
        private bool FlScadTitoli = true;
        private bool FlScadTfr = true;
        private bool FlScad104 = true;
        private bool FlScadVisite = true;
        private bool FlScadDocumenti = true;

        public Scadenzario()
        {
            try
            {
                InitializeComponent();

                MenuScadenza menuScadenza = null;
                // Must run before the checks below, since they read the flags it overwrites.
                setAbilitazioni();
                List<MenuScadenza> Menu = new List<MenuScadenza>();

                if (FlScadDecreti)
                {

                    // The label stored here is a resource string, and the selection handler
                    // identifies the entry by comparing against this same string, so the two must
                    // stay in step; every entry uses the same colour.
                    menuScadenza = new MenuScadenza("fas-archive", Properties.Resources.LblDecreti, Color.FromHex("#67586E"));
                    Menu.Add(menuScadenza);
                }

                if (FlScadEserc)
                {
                    menuScadenza = new MenuScadenza("fas-bullseye", Properties.Resources.LblEsercitazioni, Color.FromHex("#67586E"));
                    Menu.Add(menuScadenza);
                }

                if (FlScadTitoli)
                {

                    menuScadenza = new MenuScadenza("fas-graduation-cap", Properties.Resources.LblTitoli, Color.FromHex("#67586E"));
                    Menu.Add(menuScadenza);
                }

                if (FlScadTfr)
                {
                    menuScadenza = new MenuScadenza("far-money-bill-alt", Properties.Resources.LblTfr, Color.FromHex("#67586E"));
                    Menu.Add(menuScadenza);
                }

                if (FlScad104)
                {
                    menuScadenza = new MenuScadenza("fas-plus-square", Properties.Resources.LblLegge104, Color.FromHex("#67586E"));
                    Menu.Add(menuScadenza);
                }

                if (FlScadVisite)
                {
                    menuScadenza = new MenuScadenza("fas-heartbeat", Properties.Resources.LblVisite, Color.FromHex("#67586E"));
                    Menu.Add(menuScadenza);
                }

                if (FlScadDocumenti)
                {
                    menuScadenza = new MenuScadenza("far-newspaper", Properties.Resources.LblDocumenti, Color.FromHex("#67586E"));
                    Menu.Add(menuScadenza);
                }

                // The list is empty only when every flag ended up false; then the noScadenze
                // placeholder is shown and the list is hidden.
                if (Menu != null && Menu.Count > 0)
                {
                    noScadenze.IsVisible = false;
                    menuScadenzario.IsVisible = true;
                }
                else
                {
                    noScadenze.IsVisible = true;
                    menuScadenzario.IsVisible = false;
                }

  
                // Assigned even when empty, so the list's source is never left unset on the normal
                // path.
                menuScadenzario.ItemsSource = Menu;
            }
            catch(Exception ex)
            {
                // Any failure, including one from InitializeComponent or the settings loop, is
                // only written to debug output; the page then shows whatever had been set before
                // the throw.
                System.Diagnostics.Debug.WriteLine(ex);
            }
          
        }

        /// <summary>
        /// Turns the tapped entry into a type code by string equality on its label. For example, an
        /// entry built with LblTfr yields TipoScadenza "TFR" and a title of LblTfr. A label
        /// matching none of the seven leaves TipoScadenza and Title null and Icon empty, and
        /// navigation still happens.
        /// </summary>
        async void MenuScadenzario_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var IdDipendente = UserPreferences.LoadUserSelected();
            string TipoScadenza = null;
            string Title = null;
            Color ColorMenu = new Color();
            string Icon = "";


            // Clearing the selection at the end raises this event again with a null item; this
            // check makes that second call skip navigation and only reset the selection.
            var menuScadenza = e.SelectedItem as MenuScadenza;

            if (menuScadenza != null)
            {               

          
                // These are independent ifs rather than else-ifs, so if two resource labels were
                // ever equal the last matching block would decide the code.
                if (menuScadenza.Menu.Equals(Properties.Resources.LblDecreti))
                {
                    TipoScadenza = "DEC";
                    Title = Properties.Resources.LblDecreti;
                    ColorMenu = menuScadenza.ColorMenu;
                    Icon = menuScadenza.Icon;
                }

                if (menuScadenza.Menu.Equals(Properties.Resources.LblEsercitazioni))
                {
                    TipoScadenza = "ESE";
                    Title = Properties.Resources.LblEsercitazioni;
                    ColorMenu = menuScadenza.ColorMenu;
                    Icon = menuScadenza.Icon;
                }





                if (menuScadenza.Menu.Equals(Properties.Resources.LblTitoli))
                {

                    TipoScadenza = "ATT";
                    Title = Properties.Resources.LblTitoli;
                    ColorMenu = menuScadenza.ColorMenu;
                    Icon = menuScadenza.Icon;

                }

                if (menuScadenza.Menu.Equals(Properties.Resources.LblTfr))
                {
                    TipoScadenza = "TFR";
                    Title = Properties.Resources.LblTfr;
                    ColorMenu = menuScadenza.ColorMenu;
                    Icon = menuScadenza.Icon;
                }

                if (menuScadenza.Menu.Equals(Properties.Resources.LblLegge104))
                {
                    TipoScadenza = "104";
                    Title = Properties.Resources.LblLegge104;
                    ColorMenu = menuScadenza.ColorMenu;
                    Icon = menuScadenza.Icon;
                }

                if (menuScadenza.Menu.Equals(Properties.Resources.LblVisite))
                {
                    TipoScadenza = "VIS";
                    Title = Properties.Resources.LblVisite;
                    ColorMenu = menuScadenza.ColorMenu;
                    Icon = menuScadenza.Icon;
                }

                if (menuScadenza.Menu.Equals(Properties.Resources.LblDocumenti))
                {
                    TipoScadenza = "ANADOC";
                    Title = Properties.Resources.LblDocumenti;
                    ColorMenu = menuScadenza.ColorMenu;
                    Icon = menuScadenza.Icon;
                }

                // After the page is pushed, the selection is cleared so that the same entry can be
                // tapped again later.
                await Navigation.PushAsync(new ScadenzarioDettaglio(IdDipendente, TipoScadenza, Title,Icon,ColorMenu));
            }

            ((ListView)sender).SelectedItem = null;
        }


        /// <summary>
        /// Walks every function entry in the saved settings and copies FlAbilitato into the flag
        /// whose code matches. When several entries share a code, the last one wins. Missing
        /// settings or an empty list leave all flags true.
        /// </summary>
        private void setAbilitazioni()
        {
            var appConfig = UserPreferences.LoadSettings();
            if (appConfig != null && appConfig.LstFunzioni != null && appConfig.LstFunzioni.Count > 0)
            {
                foreach (var abilitaFunzione in appConfig.LstFunzioni)
                {

                    // A null TipoAbilitazione or Codice would throw here; the constructor's catch
                    // swallows it, and the menu is never bound.
                    if (abilitaFunzione.TipoAbilitazione.Codice.Equals(CacheConstants.HR7))
                    {
                        this.FlScadDecreti = abilitaFunzione.FlAbilitato;
                    }

                    if (abilitaFunzione.TipoAbilitazione.Codice.Equals(CacheConstants.HR8))
                    {
                        this.FlScadEserc = abilitaFunzione.FlAbilitato;
                    }

                    if (abilitaFunzione.TipoAbilitazione.Codice.Equals(CacheConstants.HR9))
                    {
                        // The codes are not in menu order: HR9 drives the visits flag and HR12 the
                        // titles flag.
                        this.FlScadVisite = abilitaFunzione.FlAbilitato;
                    }

                    if (abilitaFunzione.TipoAbilitazione.Codice.Equals(CacheConstants.HR10))
                    {
                        this.FlScadTfr = abilitaFunzione.FlAbilitato;
                    }

                    if (abilitaFunzione.TipoAbilitazione.Codice.Equals(CacheConstants.HR11))
                    {
                        this.FlScad104 = abilitaFunzione.FlAbilitato;
                    }

                    if (abilitaFunzione.TipoAbilitazione.Codice.Equals(CacheConstants.HR12))
                    {
                        this.FlScadTitoli = abilitaFunzione.FlAbilitato;
                    }

                    if (abilitaFunzione.TipoAbilitazione.Codice.Equals(CacheConstants.HR14))
                    {
                        this.FlScadDocumenti = abilitaFunzione.FlAbilitato;
                    }


                }

            }

        }

    }
}
