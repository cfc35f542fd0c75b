/*
 * Tests the agenda page (OrdiniDelGiorno) against a simulated server. Apri starts the app and taps
 * the agenda entry in the master menu. The tests then set the date pickers, press the search icon
 * through Cerca and read the view model's LstODG through Elenco. Elenco treats a load as finished
 * only when loading has stopped and LstODG is a different list from the one seen before the
 * action. Covered: row status, colour and font, date persistence in UserPreferences, the OPE10 and
 * OPE21 flags, the sort switch, the description filter, the detail page with read marking, and
 * opening the page from a notification tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.Core.ViewModels;
using DipendenteAppCross.DipendenteApp.View;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;

namespace DipendenteAppCross.Tests
{
    public class OrdiniDelGiornoTests
    {
        /// <summary>
        /// Evaluated once when the type initialises; every date in these tests is an offset from
        /// it.
        /// </summary>
        static readonly DateTime Oggi = DateTime.Today;

        [Fact]
        public async Task ElencoMostraGliOdgDelPeriodoConStatoColoreEPeso()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            var pagina = await Apri(a);
            // On opening, before any search, only O202 is listed.
            Assert.Equal(new[] { "O202" }, await Elenco(pagina));
            pagina.FindByName<DatePicker>("dtInizioPicker").Date = Oggi.AddDays(-1);
            pagina.FindByName<DatePicker>("dtFinePicker").Date = Oggi.AddDays(1);
            // D2 ha OPE10: anche l'annullato O203
            Assert.Equal(new[] { "O201", "O202", "O203" }, await Cerca(pagina));
            var righe = Vm(pagina).LstODG;
            // Letto is green with normal font, Non letto orange and bold, Annullato red; font is
            // not checked for the cancelled row.
            Assert.Equal(("Letto", Color.Green, FontAttributes.None), (righe[0].StatusOdg, righe[0].ColorDocumento, righe[0].FontAttributes));
            Assert.Equal(("Non letto", Color.Orange, FontAttributes.Bold), (righe[1].StatusOdg, righe[1].ColorDocumento, righe[1].FontAttributes));
            Assert.Equal(("Annullato", Color.Red), (righe[2].StatusOdg, righe[2].ColorDocumento));
            var celle = pagina.FindByName<ListView>("lstODG").TemplatedItems;
            Assert.Contains("Annullato", Testi(celle[2]));
            Assert.Contains(righe[2].Descrizione, Testi(celle[2]));
            // A search saves both picker dates in UserPreferences.
            Assert.Equal(Oggi.AddDays(-1), UserPreferences.LoadDataInizio());
            Assert.Equal(Oggi.AddDays(1), UserPreferences.LoadDataFine());
        }

        [Fact]
        public async Task InizioDopoLaFineSpostaLaFineESenzaOdgCompareIlMessaggio()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            var pagina = await Apri(a);
            pagina.FindByName<DatePicker>("dtInizioPicker").Date = Oggi.AddDays(8);
            // Moving the start past the end pulls the end to the same date, and that end is saved
            // too.
            Assert.Equal(Oggi.AddDays(8), pagina.FindByName<DatePicker>("dtFinePicker").Date);
            Assert.Equal(Oggi.AddDays(8), UserPreferences.LoadDataFine());
            Assert.Empty(await Cerca(pagina));
            // With no result, the noOdg message shows and the list is hidden.
            Assert.True(pagina.FindByName<Label>("noOdg").IsVisible);
            Assert.False(pagina.FindByName<ListView>("lstODG").IsVisible);
        }

        [Fact]
        public async Task ConOpe21CercaPerDataPagheESenzaOpe10NascondeGliAnnullati()
        {
            await using var a = await Ambiente.Crea();
            // D1's flags are edited before Attiva, so the login sees CONFPAI off and OPE21 on.
            var flag = (JsonObject)a.Server.Store.Emp("D1")["_flags"];
            flag["CONFPAI"] = false;
            flag["OPE21"] = true;
            await a.Attiva("mrossi", "Rossi2026!");
            var pagina = await Apri(a);
            pagina.FindByName<DatePicker>("dtInizioPicker").Date = Oggi.AddDays(-2);
            pagina.FindByName<DatePicker>("dtFinePicker").Date = Oggi.AddDays(-2);
            // O102 (giorno -3) ha data paghe -2; O103 (giorno -2) è annullato
            Assert.Equal(new[] { "O102", "O113" }, (await Cerca(pagina)).OrderBy(x => x));
        }

        [Fact]
        public async Task InterruttoreOrdinaPerDataOComeRispondeIlServer()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            var pagina = await Apri(a);
            pagina.FindByName<DatePicker>("dtInizioPicker").Date = Oggi.AddDays(-1);
            pagina.FindByName<DatePicker>("dtFinePicker").Date = Oggi.AddDays(1);
            Assert.Equal(new[] { "O201", "O202", "O203" }, await Cerca(pagina));
            var prima = Vm(pagina).LstODG;
            // Turning the switch off keeps the server's order, here the reverse of the date order;
            // prima makes Elenco wait for the reloaded list.
            pagina.FindByName<Switch>("btnOrdinamento").IsToggled = false;
            Assert.Equal(new[] { "O203", "O202", "O201" }, await Elenco(pagina, prima));
        }

        [Fact]
        public async Task RicercaAvanzataFiltraPerDescrizione()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            var pagina = await Apri(a);
            pagina.FindByName<Button>("btnRicAvanzata").SendClicked();
            // The button hides itself and shows the advanced-search panel.
            Assert.True(pagina.FindByName<StackLayout>("stkRicercaAvanzata").IsVisible);
            Assert.False(pagina.FindByName<Button>("btnRicAvanzata").IsVisible);
            pagina.FindByName<DatePicker>("dtInizioPicker").Date = Oggi.AddDays(-5);
            pagina.FindByName<DatePicker>("dtFinePicker").Date = Oggi.AddDays(4);
            pagina.FindByName<Entry>("entryDescrizioneOdg").Text = "portierato";
            Assert.Equal(new[] { "O201" }, await Cerca(pagina));
            // Stored text is capitalised while the filter is lower case, so the second search
            // shows the match ignores case and keeps the "&".
            a.Server.Store.OdgById("O202")["descrizione"] = "Portierato & reception";
            pagina.FindByName<Entry>("entryDescrizioneOdg").Text = "portierato & reception";
            Assert.Equal(new[] { "O202" }, await Cerca(pagina));
        }

        [Fact]
        public async Task DettaglioCaricaLeAttivitaERegistraLaLetturaDiUnOdgNonLetto()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            var pagina = await Apri(a);
            // O201's read time is kept to prove that reopening it does not change it.
            var letturaO201 = (long)a.Server.Store.OdgById("O201")["dtLettura"];
            pagina.FindByName<DatePicker>("dtInizioPicker").Date = Oggi.AddDays(-1);
            // Only the start moves back one day; the end keeps its current value, and the result
            // is O201 and O202.
            Assert.Equal(new[] { "O201", "O202" }, await Cerca(pagina));

            // O201 è già letto: aprirlo non registra la lettura
            pagina.FindByName<ListView>("lstODG").NotifyRowTapped(0);
            var letto = await a.AttendiPagina<OrdineGiornoDettaglio>();
            Assert.Equal("O201", letto.Odg.IdOrdineGiorno);
            await letto.Navigation.PopAsync();

            pagina.FindByName<ListView>("lstODG").NotifyRowTapped(1);
            // The check against `letto` stops the wait from accepting the detail page that was
            // already closed.
            var dettaglio = await Ambiente.Attendi(() => a.Visibile is OrdineGiornoDettaglio d && d != letto ? d : null);
            Assert.Equal("O202", dettaglio.Odg.IdOrdineGiorno);
            var attivita = dettaglio.FindByName<ListView>("lstAttivita");
            // O202 has three activities; the first is shown as still to be done.
            Assert.Equal(3, attivita.ItemsSource.Cast<object>().Count());
            Assert.Contains("Da eseguire", Testi(attivita.TemplatedItems[0]));
            Assert.Contains(Discendenti(dettaglio).OfType<Label>(), l => l.Text == dettaglio.Odg.Descrizione);
            // Opening an unread agenda item sets dtLettura on the server.
            await Ambiente.Attendi(() => a.Server.Store.OdgById("O202")["dtLettura"] != null);
            Assert.Equal(letturaO201, (long)a.Server.Store.OdgById("O201")["dtLettura"]);
        }

        [Fact]
        public async Task NotificaApreGliOdgConLeDateDellaRichiesta()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            a.Avvia();
            await a.AttendiPagina<HomePage>();
            // Start, end and payroll dates are three different days, so the following assertions
            // show which ones the page used.
            TocchiNotifica(Oggi.AddDays(-1), Oggi.AddDays(1), Oggi.AddDays(4));
            var pagina = await a.AttendiPagina<OrdiniDelGiorno>();
            Assert.Equal(Oggi.AddDays(-1), pagina.FindByName<DatePicker>("dtInizioPicker").Date);
            Assert.Equal(Oggi.AddDays(1), pagina.FindByName<DatePicker>("dtFinePicker").Date);
            Assert.Equal(new[] { "O201", "O202", "O203" }, await Elenco(pagina));
            // The page opened from the notification has one toolbar item, which leads back to
            // HomePage.
            var indietro = pagina.ToolbarItems.Single();
            indietro.Activate();
            await a.AttendiPagina<HomePage>();
        }

        [Fact]
        public async Task NotificaConOpe21UsaLaDataPaghe()
        {
            await using var a = await Ambiente.Crea();
            ((JsonObject)a.Server.Store.Emp("D2")["_flags"])["OPE21"] = true;
            await a.Attiva("lbianchi", "Bianchi2026!");
            a.Avvia();
            await a.AttendiPagina<HomePage>();
            TocchiNotifica(Oggi.AddDays(-1), Oggi.AddDays(1), Oggi.AddDays(4));
            var pagina = await a.AttendiPagina<OrdiniDelGiorno>();
            // With OPE21, both pickers take the payroll date from the request instead of its start
            // and end, and only O205 matches.
            Assert.Equal(Oggi.AddDays(4), pagina.FindByName<DatePicker>("dtInizioPicker").Date);
            Assert.Equal(Oggi.AddDays(4), pagina.FindByName<DatePicker>("dtFinePicker").Date);
            Assert.Equal(new[] { "O205" }, await Elenco(pagina));
        }

        // The device delivers the tap on a request notification (typeClass 1 = RICHIESTA).
        private static void TocchiNotifica(DateTime inizio, DateTime fine, DateTime paghe)
        {
            // The request goes into objectJson as JSON, with dates as yyyy-MM-dd strings; all
            // payload values, typeClass included, are strings or serialised text.
            var richiesta = new { id = "CT4", numero = "000019", codiceTipoRichiesta = 2,
                dtInizioOdgString = inizio.ToString("yyyy-MM-dd"), dtFineOdgString = fine.ToString("yyyy-MM-dd"), dtPagheOdgString = paghe.ToString("yyyy-MM-dd") };
            // OpenNotification must report that the tap was handled.
            Assert.True(CrossFirebasePushNotification.Device.OpenNotification(new Dictionary<string, object>
            {
                ["titoloNotifica"] = "Richiesta",
                ["testoNotifica"] = "Aggiornamento richiesta",
                ["objectJson"] = JsonConvert.SerializeObject(richiesta),
                ["typeClass"] = "1",
            }));
        }

        private static async Task<OrdiniDelGiorno> Apri(Ambiente a)
        {
            a.Avvia();
            var main = await Ambiente.Attendi(() => a.App.MainPage as MainPage);
            await a.AttendiPagina<HomePage>();
            var lista = main.Master.FindByName<ListView>("listView");
            // ItemsSource may still be null, so `?.` yields null and the wait continues, as it
            // does while the agenda entry is missing (-1).
            var i = await Ambiente.Attendi(() => lista.ItemsSource?.Cast<MasterPageItem>().ToList().FindIndex(v => v.Title == Properties.Resources.TitleODG) is int n && n >= 0 ? (int?)n : null);
            lista.NotifyRowTapped(i.Value);
            return await a.AttendiPagina<OrdiniDelGiorno>();
        }

        private static OrdiniDelGiornoViewModel Vm(Page pagina) => (OrdiniDelGiornoViewModel)pagina.BindingContext;

        // The list once a load after `prima` has ended.
        private static async Task<string[]> Elenco(OrdiniDelGiorno pagina, object prima = null)
        {
            var vm = Vm(pagina);
            // Returns null until loading has stopped and LstODG is a new non-null list; a null
            // `prima` accepts any finished list.
            var l = await Ambiente.Attendi(() => !vm.IsLoading && vm.LstODG != null && vm.LstODG != prima ? vm.LstODG : null);
            return l.Select(o => o.IdOrdineGiorno).ToArray();
        }

        // The search button (RefreshCommand) with the dates the pickers hold.
        private static async Task<string[]> Cerca(OrdiniDelGiorno pagina)
        {
            var vm = Vm(pagina);
            // The current list is captured only after any load in progress ends, so Elenco waits
            // for the list produced by this click.
            await Ambiente.Attendi(() => !vm.IsLoading && vm.LstODG != null);
            var prima = vm.LstODG;
            // The search button is the single IconButton whose text is the "md-search" icon.
            Discendenti(pagina).OfType<Plugin.Iconize.IconButton>().Single(b => b.Text == "md-search").SendClicked();
            return await Elenco(pagina, prima);
        }

        private static List<string> Testi(Cell cella) =>
            Discendenti(((ViewCell)cella).View).OfType<Label>().Select(l => l.Text).ToList();

        private static IEnumerable<Element> Discendenti(Element e)
        {
            yield return e;
            // Only ContentPage content and Layout<View> children are descended into; a ContentPage
            // without content and any other element end the branch, after yielding themselves
            // first.
            IEnumerable<Element> figli = e switch
            {
                ContentPage p when p.Content != null => new Element[] { p.Content },
                Layout<Xamarin.Forms.View> l => l.Children,
                _ => Enumerable.Empty<Element>(),
            };
            foreach (var d in figli.SelectMany(Discendenti))
            {
                yield return d;
            }
        }
    }
}
