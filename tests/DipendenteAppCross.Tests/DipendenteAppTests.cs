/*
 * Drives the employee app through its real pages and checks what they show against a simulated
 * server. Each test builds an Ambiente. When it passes credentials, the test can start the app at
 * once. When it passes none, the test first edits employee flags in the server store and then logs
 * in with Attiva. After Avvia, pages are reached by simulated taps: master menu rows (ApriVoce,
 * via Voci), the launcher (EntraDalLauncher, ApriDaLauncher) or home buttons. Assertions read
 * labels found by walking the view tree (Viste, Testi), view-model state, the addresses the app
 * opened (Indirizzi) and the server store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteAppCross.DipendenteApp.ViewModels;
using Xamarin.Forms;
using Xunit;
using XView = Xamarin.Forms.View;

namespace DipendenteAppCross.Tests
{
    public class DipendenteAppTests
    {
        // ---------- MainPage e menu ----------

        [Fact]
        public async Task MainPageSalutaMostraLeVociDeiFlagECaricaLeTimbratureSalvate()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            // The clocking is saved locally before Avvia, so startup finds it pending; the last
            // assertion waits until the server store holds the same id.
            DbHelper.InsertTimbrature(new TimbraturaDipendente { Id = "T5-LOC1", IdDipendente = "D2", NumBadge = "0002", FlagEntrata = true, OrarioTimbratura = DateTime.Now });
            a.Avvia();
            var main = await Ambiente.Attendi(() => a.App.MainPage as MainPage);
            var menu = (MasterPage)main.Master;
            // Waiting for HomePage means startup has finished before the menu labels are read.
            await a.AttendiPagina<HomePage>();
            Assert.Equal(Properties.Resources.LblCiao + " Laura Bianchi", menu.FindByName<Label>("textTitolo").Text);
            Assert.Equal("Alfa Servizi srl", menu.FindByName<Label>("textAzienda").Text);
            // The launcher link stays hidden for this login;
            // ConEntrambiIModuliIlMenuRiportaAlLauncher shows it visible for the login that has
            // both modules.
            Assert.False(menu.FindByName<Label>("lblLaunchScreen").IsVisible);
            var voci = await Voci(a);
            Assert.Contains(Properties.Resources.TitleAssenze, voci);
            Assert.Contains(Properties.Resources.TitleCambioTurno, voci);
            Assert.Contains(Properties.Resources.TitleTimbrature, voci);
            Assert.Contains(Properties.Resources.TitleDocAmministrativi, voci);
            // The daily-summary entry is absent by default for D2 and appears once OPE19 is
            // switched on, as in the next test.
            Assert.DoesNotContain(Properties.Resources.TitleRiepilogoTimb, voci);
            await Ambiente.Attendi(() => a.Server.Store.Clockings.Any(t => (string)t["id"] == "T5-LOC1"));
        }

        [Fact]
        public async Task VociDelMenuSpenteDaiFlagMancano()
        {
            await using var a = await Ambiente.Crea();
            // Flags are changed in the server store before Attiva logs in, so the login picks up
            // the edited values.
            var flag = (JsonObject)a.Server.Store.Emp("D2")["_flags"];
            flag["OPE5"] = false;
            flag["OPE6"] = false;
            flag["OPE4"] = false;
            flag["HR15"] = false;
            flag["OPE19"] = true;
            await a.Attiva("lbianchi", "Bianchi2026!");
            a.Avvia();
            var voci = await Voci(a);
            Assert.DoesNotContain(Properties.Resources.TitleAssenze, voci);
            Assert.DoesNotContain(Properties.Resources.TitleCambioTurno, voci);
            Assert.DoesNotContain(Properties.Resources.TitleTimbrature, voci);
            Assert.DoesNotContain(Properties.Resources.TitleDocAmministrativi, voci);
            Assert.Contains(Properties.Resources.TitleRiepilogoTimb, voci);
            Assert.Contains(Properties.Resources.TitleAnagrafica, voci);
            var home = await a.AttendiPagina<HomePage>();
            // With those flags off, Bacheca is the only visible home button left, and it must be
            // exactly one.
            Assert.Equal(Properties.Resources.TitleBacheca, Assert.Single(Viste(home).OfType<Button>(), b => b.IsVisible).Text);
        }

        [Fact]
        public async Task ConEntrambiIModuliIlMenuRiportaAlLauncher()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var main = await EntraDalLauncher(a);
            var lancia = main.Master.FindByName<Label>("lblLaunchScreen");
            Assert.True(lancia.IsVisible);
            Assert.Contains(Properties.Resources.TitleRiepilogoTimb, await Voci(a));
            // Tapping the launcher label must bring back LauncherPage, not stay inside the
            // employee app.
            Tocca(lancia);
            await a.AttendiPagina<LauncherPage>();
        }

        [Fact]
        public async Task TimbratureDalMenuOfflineApreTimbratureOffline()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            a.Avvia();
            // The same menu entry opens the online Timbrature page first, then TimbratureOffline
            // once DIPENDENTE_OFFLINE is "1".
            await ApriVoce<DipendenteAppCross.View.Timbrature>(a, Properties.Resources.TitleTimbrature);
            Environment.SetEnvironmentVariable("DIPENDENTE_OFFLINE", "1");
            try
            {
                await ApriVoce<TimbratureOffline>(a, Properties.Resources.TitleTimbrature);
            }
            finally
            {
                // Environment variables are process-wide, so the flag is cleared even when the
                // assertion throws.
                Environment.SetEnvironmentVariable("DIPENDENTE_OFFLINE", null);
            }
        }

        // ---------- HomePage ----------

        [Fact]
        public async Task HomePageApreLeQuattroPagineComeModaliConIndietro()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            a.Avvia();
            var home = await a.AttendiPagina<HomePage>();
            // Only visible buttons count: the home page can hold hidden ones, as
            // VociDelMenuSpenteDaiFlagMancano shows.
            var bottoni = Viste(home).OfType<Button>().Where(b => b.IsVisible).ToList();
            Assert.Equal(4, bottoni.Count);
            // Button order is fixed: Bacheca, DocumentiPersonali, GestioneAssenze, CambioTurno;
            // each must open modally and return home.
            await ApreModaleETorna<Bacheca>(a, bottoni[0]);
            await ApreModaleETorna<DocumentiPersonali>(a, bottoni[1]);
            await ApreModaleETorna<GestioneAssenze>(a, bottoni[2]);
            await ApreModaleETorna<CambioTurno>(a, bottoni[3]);
        }

        // ---------- Pagine di sola lettura ----------

        [Fact]
        public async Task AnagraficaMostraIDatiDelDipendente()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            a.Avvia();
            var pagina = await ApriVoce<Anagrafica>(a, Properties.Resources.TitleAnagrafica);
            await Ambiente.Attendi(() => !((DipendenteViewModel)pagina.BindingContext).IsLoading && Testi(pagina).Contains("Laura Bianchi"));   // tutte le etichette aggiornate
            var testi = Testi(pagina);
            Assert.Contains("25/07/1990", testi);
            Assert.Contains("Bergamo", testi);
            Assert.Contains("BNCLRA90L65A794K", testi);
            Assert.Contains("01/02/2019", testi);
            Assert.Contains("CCNL Multiservizi", testi);
            Assert.Contains("Pulizie Milano", testi);
        }

        [Fact]
        public async Task BachecaElencaIDocumentiEApreQuelloScelto()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var lista = await ApriBacheca(a);
            // The order is asserted too, so the list must keep the order the page gives it, not an
            // alphabetical one.
            Assert.Equal(new[] { "Comunicazione personale.docx", "Turni del mese.xlsx", "Circolare ferie estive.pdf", "Foto evento aziendale.jpg", "Regolamento aziendale.pdf" },
                lista.TemplatedItems.Select(c => ((Documento)c.BindingContext).NomeFile));
            Assert.Contains("Circolare ferie estive.pdf", Testi(lista.TemplatedItems[2]));
            // Each cell must hold exactly one IconLabel, and its icon must be set.
            Assert.All(lista.TemplatedItems, c => Assert.NotNull(Viste(c).OfType<Plugin.Iconize.IconLabel>().Single().Icon));
            // Row 2 is the document published as PUB1. Tapping it must open its download address
            // with id F-DOC1 and stamp dtLettura on the server.
            lista.NotifyRowTapped(2);
            var uri = await Ambiente.Attendi(() => a.Indirizzi.FirstOrDefault());
            Assert.Equal(a.Server.BaseUrl + "/epw/reporting/download?id=F-DOC1", uri.ToString());
            Assert.NotNull(a.Server.Store.Documents.Single(d => (string)d["idPubblicazione"] == "PUB1")["dtLettura"]);
        }

        [Fact]
        public async Task BachecaSiRicaricaTirandoLaLista()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var lista = await ApriBacheca(a);
            // Hiding PUB4 ("Turni del mese.xlsx") on the server and pulling to refresh must drop
            // the list from 5 to 4 rows and end the refreshing state.
            a.Server.Store.Documents.Single(d => (string)d["idPubblicazione"] == "PUB4")["flVisibile"] = false;
            lista.SendRefreshing();
            await Ambiente.Attendi(() => lista.TemplatedItems.Count == 4 && !lista.IsRefreshing);
            Assert.DoesNotContain(lista.TemplatedItems, c => ((Documento)c.BindingContext).NomeFile == "Turni del mese.xlsx");
        }

        [Fact]
        public async Task DocumentiPersonaliMostraLAnnoInCorsoEApreIlDocumento()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var pagina = await ApriDaLauncher<DocumentiPersonali>(a, Properties.Resources.TitleDocAmministrativi);
            var anno = DateTime.Now.Year;
            // Expected ids are D1's payslips whose dataEfficacia (Unix milliseconds) falls in the
            // current year; they are sorted because Ids also sorts, so row order does not matter.
            var attesi = a.Server.Store.PaySlips
                .Where(d => (string)d["idDipendente"] == "D1" && DateTimeOffset.FromUnixTimeMilliseconds((long)d["dataEfficacia"]).UtcDateTime.Year == anno)
                .Select(d => (string)d["id"]).OrderBy(x => x).ToList();
            Assert.NotEmpty(attesi);
            var lista = pagina.FindByName<ListView>("lstBustePaga");
            await Ambiente.Attendi(() => Ids(lista).SequenceEqual(attesi));
            // The year picker starts on the current year, which is why the list matches the
            // current-year payslips.
            Assert.Equal(anno, pagina.FindByName<Picker>("yearPicker").SelectedItem);
            var primo = (DocumentoPersonale)lista.TemplatedItems[0].BindingContext;
            Assert.Contains(primo.DescrBustaPaga, Testi(lista.TemplatedItems[0]));
            lista.NotifyRowTapped(0);
            var uri = await Ambiente.Attendi(() => a.Indirizzi.FirstOrDefault());
            // The download address is the server base plus "F-" and the payslip id.
            Assert.Equal(a.Server.BaseUrl + "/epw/reporting/download?id=F-" + primo.Id, uri.ToString());
            Assert.NotNull(a.Server.Store.PaySlips.Single(d => (string)d["id"] == primo.Id)["dataLettura"]);

            UserPreferences.DeleteConfigurazioneApp();   // configurazione persa, come dopo un 401
            lista.NotifyRowTapped(0);
            // Without the configuration, the tap only clears the selection: Indirizzi must still
            // hold just the first address.
            await Ambiente.Attendi(() => lista.SelectedItem == null);
            Assert.Single(a.Indirizzi);
        }

        [Fact]
        public async Task DocumentiPersonaliAnnoSenzaDocumentiMostraIlMessaggio()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            a.Avvia();
            var pagina = await ApriVoce<DocumentiPersonali>(a, Properties.Resources.TitleDocAmministrativi);
            var vuoto = Viste(pagina).OfType<Label>().Single(l => l.Text == Properties.Resources.LblNoBustePaga);
            var lista = pagina.FindByName<ListView>("lstBustePaga");
            // The empty-list message is looked up once, before the data arrives, and its
            // visibility is then watched.
            await Ambiente.Attendi(() => lista.TemplatedItems.Count > 0 && !vuoto.IsVisible);   // elenco e messaggio si aggiornano uno dopo l'altro
            // Picker index 10 is a year with no payslips for D2, so the list empties and the
            // message shows.
            pagina.FindByName<Picker>("yearPicker").SelectedIndex = 10;
            await Ambiente.Attendi(() => vuoto.IsVisible && lista.TemplatedItems.Count == 0);
        }

        [Fact]
        public async Task ScadenzarioApreLeScadenzeDellaCategoriaConIconaEColore()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var pagina = await ApriDaLauncher<DipendenteAppCross.View.Scadenzario>(a, Properties.Resources.TitleScadenziario);
            var dettaglio = await ApriCategoria(a, pagina, Properties.Resources.LblVisite);
            Assert.Equal(Properties.Resources.LblVisite, dettaglio.Title);
            var lista = dettaglio.FindByName<ListView>("lstScadenze");
            // The Visite category holds SC6 and SC7 for this login, each with the heartbeat icon
            // and the same menu colour.
            await Ambiente.Attendi(() => lista.TemplatedItems.Count == 2);
            var scadenze = lista.TemplatedItems.Select(c => (NotificaScadenza)c.BindingContext).ToList();
            Assert.Equal(new[] { "SC6", "SC7" }, scadenze.Select(s => s.Id));
            Assert.All(scadenze, s => Assert.Equal("fas-heartbeat", s.Icon));
            Assert.All(scadenze, s => Assert.Equal(Color.FromHex("#67586E"), s.ColorMenu));
            // The due date is rendered in dd/MM/yyyy form in the first cell.
            Assert.Contains(scadenze[0].DtScadenza.Value.ToString("dd/MM/yyyy"), Testi(lista.TemplatedItems[0]));

            // Going back to Scadenzario lets ApriCategoria tap another row on the same page
            // instance.
            await dettaglio.Navigation.PopAsync();
            var tfr = await ApriCategoria(a, pagina, Properties.Resources.LblTfr);
            Assert.Equal(Properties.Resources.LblTfr, tfr.Title);
            var listaTfr = tfr.FindByName<ListView>("lstScadenze");
            await Ambiente.Attendi(() => listaTfr.TemplatedItems.Count == 1);
            Assert.Equal("SC9", ((NotificaScadenza)listaTfr.TemplatedItems[0].BindingContext).Id);
        }

        [Fact]
        public async Task ScadenzarioSegueIFlagEMostraIlMessaggioSenzaScadenze()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            a.Avvia();
            var pagina = await ApriVoce<DipendenteAppCross.View.Scadenzario>(a, Properties.Resources.TitleScadenziario);
            // The categories come from the menu's ItemsSource, which follows D2's flags: Visite is
            // absent while Decreti is present.
            var categorie = pagina.FindByName<ListView>("menuScadenzario").ItemsSource.Cast<MenuScadenza>().Select(m => m.Menu).ToList();
            Assert.DoesNotContain(Properties.Resources.LblVisite, categorie);
            Assert.Contains(Properties.Resources.LblDecreti, categorie);
            var dettaglio = await ApriCategoria(a, pagina, Properties.Resources.LblDecreti);
            // The detail page reuses the noOdg label for its empty message and hides lstScadenze.
            var vuoto = dettaglio.FindByName<Label>("noOdg");
            await Ambiente.Attendi(() => vuoto.IsVisible);
            Assert.Equal(Properties.Resources.LblScadenzeNonPresenti, vuoto.Text);
            Assert.False(dettaglio.FindByName<ListView>("lstScadenze").IsVisible);
        }

        [Fact]
        public async Task ModalitaTurnazioneConfrontaTurnoTeoricoEdEffettivo()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var pagina = await ApriDaLauncher<ModalitaTurnazione>(a, Properties.Resources.TitleModalitaTurnazione);
            var lista = pagina.FindByName<ListView>("lstTurnazione");
            // Waiting for the cycle description ensures the rows are loaded before counting them.
            await Ambiente.Attendi(() => Testi(pagina).Contains("Ciclo 6 giorni: 2 mattine, 2 pomeriggi, 2 riposi"));
            Assert.Equal(29, lista.TemplatedItems.Count);
            // Row index 7 is today's row among the 29 rows.
            var oggi = lista.TemplatedItems[7];
            // The circle icon text is dropped, leaving the date, the theoretical shift "M" and the
            // actual shift "M/P".
            Assert.Equal(new[] { DateTime.Today.ToString("dd/MM/yyyy"), "M", "M/P" }, Testi(oggi).Where(t => t != "fas-circle"));
        }

        [Fact]
        public async Task RiepilogoTimbratureMostraLeTimbratureDelGiornoOIlMessaggio()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var pagina = await ApriDaLauncher<RiepilogoTimbrature>(a, Properties.Resources.TitleRiepilogoTimb);
            var lista = Viste(pagina).OfType<ListView>().Single();
            var vuoto = Viste(pagina).OfType<Label>().Single(l => l.Text == "Nessuna timbratura presente");
            var cerca = Viste(pagina).OfType<Button>().Single();
            // Yesterday holds an entry at 07:58 and an exit at 12:03; today holds none, so the
            // second search shows the message and hides the list.
            pagina.FindByName<DatePicker>("pickerDataRiepilogo").Date = DateTime.Today.AddDays(-1);
            cerca.SendClicked();
            await Ambiente.Attendi(() => lista.TemplatedItems.Count == 2);
            Assert.Equal(new[] { "ENTRATA - ", "07:58" }, Testi(lista.TemplatedItems[0]));
            Assert.Equal(new[] { "USCITA - ", "12:03" }, Testi(lista.TemplatedItems[1]));
            Assert.False(vuoto.IsVisible);
            pagina.FindByName<DatePicker>("pickerDataRiepilogo").Date = DateTime.Today;
            cerca.SendClicked();
            await Ambiente.Attendi(() => vuoto.IsVisible && lista.TemplatedItems.Count == 0);
            Assert.False(lista.IsVisible);
        }

        // ---------- aiuti ----------

        private static async Task<List<string>> Voci(Ambiente a)
        {
            // The list is read only once MainPage exists, and titles come back in row order, so an
            // index here is the row that NotifyRowTapped expects.
            var main = await Ambiente.Attendi(() => a.App.MainPage as MainPage);
            var lista = main.Master.FindByName<ListView>("listView");
            return await Ambiente.Attendi(() => lista.ItemsSource.Cast<MasterPageItem>().Select(v => v.Title).ToList());
        }

        private static async Task<T> ApriVoce<T>(Ambiente a, string titolo) where T : Page
        {
            var main = await Ambiente.Attendi(() => a.App.MainPage as MainPage);
            var lista = main.Master.FindByName<ListView>("listView");
            var i = (await Voci(a)).IndexOf(titolo);
            // Passing the title as the message names the missing entry when the assertion fails.
            Assert.True(i >= 0, titolo);
            lista.NotifyRowTapped(i);
            return await a.AttendiPagina<T>();
        }

        // mrossi ha entrambi i moduli: l'avvio apre il launcher, da cui si sceglie la Dipendente App.
        private static async Task<MainPage> EntraDalLauncher(Ambiente a)
        {
            a.Avvia();
            var launcher = await a.AttendiPagina<LauncherPage>();
            var lista = launcher.FindByName<ListView>("lstLauncher");
            // FindIndex gives -1 while "Dipendente App" is missing; the pattern turns that into
            // null, so the wait continues until the entry is listed.
            var i = await Ambiente.Attendi(() => lista.ItemsSource.Cast<MenuHome>().ToList().FindIndex(m => m.Menu == "Dipendente App") is int n && n >= 0 ? (int?)n : null);
            lista.NotifyRowTapped(i.Value);
            return await Ambiente.Attendi(() => a.App.MainPage as MainPage);
        }

        private static async Task<T> ApriDaLauncher<T>(Ambiente a, string titolo) where T : Page
        {
            await EntraDalLauncher(a);
            return await ApriVoce<T>(a, titolo);
        }

        private static async Task<ListView> ApriBacheca(Ambiente a)
        {
            var pagina = await ApriDaLauncher<Bacheca>(a, Properties.Resources.TitleBacheca);
            var lista = pagina.FindByName<ListView>("lstBacheca");
            // Bacheca is ready once all five documents are templated and the list is visible.
            await Ambiente.Attendi(() => lista.TemplatedItems.Count == 5 && lista.IsVisible);
            return lista;
        }

        private static async Task<DipendenteAppCross.View.ScadenzarioDettaglio> ApriCategoria(Ambiente a, DipendenteAppCross.View.Scadenzario pagina, string categoria)
        {
            var menu = pagina.FindByName<ListView>("menuScadenzario");
            // The row index is the category's position in the menu's ItemsSource.
            menu.NotifyRowTapped(menu.ItemsSource.Cast<MenuScadenza>().ToList().FindIndex(m => m.Menu == categoria));
            return await a.AttendiPagina<DipendenteAppCross.View.ScadenzarioDettaglio>();
        }

        private static async Task ApreModaleETorna<T>(Ambiente a, Button bottone) where T : Page
        {
            bottone.SendClicked();
            var pagina = await a.AttendiPagina<T>();
            // Exactly one modal page must be open: the page opened by the button.
            Assert.Single(Application.Current.MainPage.Navigation.ModalStack);
            var lista = Viste(pagina).OfType<ListView>().First();
            // Waiting for a visible, non-empty first list makes sure the page has loaded before it
            // is closed.
            await Ambiente.Attendi(() => lista.IsVisible && lista.TemplatedItems.Count > 0);
            // The toolbar item labelled "indietro" closes the modal, and HomePage must come back.
            pagina.ToolbarItems.Single(t => t.Text == "indietro").Activate();
            await a.AttendiPagina<HomePage>();
        }

        private static void Tocca(Label etichetta) =>
            etichetta.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(etichetta);

        private static List<string> Ids(ListView lista) =>
            lista.TemplatedItems.Select(c => ((BaseModel)c.BindingContext).Id).OrderBy(x => x).ToList();

        private static List<string> Testi(object elemento) =>
            Viste(elemento).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text).ToList();

        private static IEnumerable<XView> Viste(object elemento)
        {
            // Walks the tree depth-first, parent before children. A ViewCell starts from its View
            // and a ContentPage from its Content; any other object must itself be a View.
            var v = elemento is ViewCell c ? c.View : elemento is ContentPage p ? p.Content : elemento as XView;
            // A null Content, including one reached through a child, ends that branch without
            // yielding anything.
            if (v == null)
            {
                yield break;
            }
            yield return v;
            // Only Layout<View>, ContentView and ScrollView are descended into; other views are
            // yielded as leaves.
            IEnumerable<XView> figli = v is Layout<XView> l ? l.Children : v is ContentView cv ? new[] { cv.Content } : v is ScrollView s ? new[] { s.Content } : Enumerable.Empty<XView>();
            // The children are copied to a list before the recursion walks them.
            foreach (var f in figli.ToList())
            {
                foreach (var x in Viste(f))
                {
                    yield return x;
                }
            }
        }
    }
}
