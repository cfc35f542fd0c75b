/*
 * UI tests for absence requests. Each test creates an Ambiente logged in as a given user, drives
 * the Xamarin.Forms pages by sending simulated clicks, taps, cell appearances and refreshes, and
 * then checks both the rendered labels and the records held in the server store. The helpers at
 * the bottom navigate from the start, through the launcher when it appears and the master menu, to
 * the paginated list, and they open existing or new requests. Because the pages load
 * asynchronously, most checks that follow an action wait through Ambiente.Attendi, AttendiPagina
 * or AttendiAvviso instead of asserting at once. Some tests change store records or call Answer
 * between steps to control what the app receives on its next load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteServer;
using Xamarin.Forms;
using Xunit;
using XView = Xamarin.Forms.View;

namespace DipendenteAppCross.Tests
{
    public class AssenzeTests
    {
        [Fact]
        public async Task ElencoDalMenuCaricaLePagineFinoAllaFineEAggiornaDallaPrima()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var lista = Lista(await ApriAssenze(a));
            // The list must use element recycling, and this is checked before any row is loaded.
            Assert.Equal(ListViewCachingStrategy.RecycleElement, lista.CachingStrategy);
            // Waits until the list is shown with a full first page. The store has 12 requests here
            // (000012 down to 000001), so two are left for the second page.
            await Ambiente.Attendi(() => lista.IsVisible && Righe(lista).Count == 10);
            Assert.Equal("000012", Righe(lista)[0].Numero);
            var riga = Testi(lista.TemplatedItems[0]);
            Assert.Contains("Confermata", riga);
            Assert.Contains("ROL", riga);
            Assert.Contains(DateTime.Today.AddDays(20).ToString("dd/MM/yyyy"), riga);
            Assert.Contains("10:00:00", riga);
            // The first label of a cell carries the status colour, which is green for a confirmed
            // request.
            Assert.Equal(Color.Green, Viste(lista.TemplatedItems[0]).OfType<Label>().First().TextColor);
            Assert.DoesNotContain("10:00:00", Testi(lista.TemplatedItems[1]));   // RA11 Ferie: niente ore

            // RA1 is row 000001, which sits on the second page, so changing it affects only the
            // next fetch and not the rows already shown.
            var ra1 = a.Server.Store.Absences.Single(r => J.S(r, "id") == "RA1");
            ra1["codiceTipoRichiesta"] = "uno";   // la pagina seguente non si legge
            // The appearance of index 9, the last loaded cell, is what asks for the next page.
            lista.SendCellAppearing(lista.TemplatedItems[9]);
            await a.AttendiAvviso("Si è verificato un problema");
            // The footer spinner must stop after the failed load, and the retry only starts once
            // it has.
            await Ambiente.Attendi(() => !((ActivityIndicator)lista.Footer).IsRunning);
            // A numeric value again makes the same page readable on retry.
            ra1["codiceTipoRichiesta"] = 1;
            lista.SendCellAppearing(lista.TemplatedItems[9]);
            // 10 rows from the first page plus 2 from the second gives 12, so the last row is
            // 000001.
            await Ambiente.Attendi(() => Righe(lista).Count == 12);
            Assert.Equal("000001", Righe(lista)[11].Numero);
            await Ambiente.Attendi(() => !((ActivityIndicator)lista.Footer).IsRunning);
            lista.SendCellAppearing(lista.TemplatedItems[11]);
            // Checked without waiting, because once the server has reported no further page, the
            // last cell appearing starts no load.
            Assert.False(((ActivityIndicator)lista.Footer).IsRunning);           // il server non ha altre pagine

            // Changes RA10's state on the server side, so the refreshed list must show it as
            // refused.
            a.Server.Store.Answer("D1", "RA10", "RA10-S2", 2);
            lista.SendRefreshing();
            // The refresh drops the 12 loaded rows and reloads only the first page, so the count
            // goes back to 10.
            await Ambiente.Attendi(() => !lista.IsRefreshing && Righe(lista).Count == 10);
            var ra10 = Righe(lista).FindIndex(r => r.Numero == "000010");
            Assert.Contains("Rifiutata", Testi(lista.TemplatedItems[ra10]));
            Assert.Equal(Color.Red, Righe(lista)[ra10].ColorDocumento);
            lista.SendCellAppearing(lista.TemplatedItems[9]);
            await Ambiente.Attendi(() => Righe(lista).Count == 12);
            // 12 distinct numbers show that the second page was appended after the refresh without
            // repeating rows of the first.
            Assert.Equal(12, Righe(lista).Select(r => r.Numero).Distinct().Count());
        }

        [Fact]
        public async Task GestioneAssenzeDallaHomeSiApreModaleConLaPrimaPagina()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            await ApriDipendenteApp(a);
            var home = await a.AttendiPagina<HomePage>();
            Viste(home).OfType<Button>().Single(b => b.Text == Properties.Resources.TitleGestioneAssenze).SendClicked();
            var pagina = await a.AttendiPagina<GestioneAssenze>();
            // A non-empty ModalStack shows that the page was pushed modally and not on the
            // navigation stack.
            Assert.NotEmpty(pagina.Navigation.ModalStack);
            var lista = pagina.FindByName<ListView>("lstAssenze");
            await Ambiente.Attendi(() => lista.IsVisible && Righe(lista).Count == 10);
            Assert.Equal("000012", Righe(lista)[0].Numero);
            Assert.Contains("Da Confermare", Testi(lista.TemplatedItems[1]));
            // Orange marks a request still waiting for confirmation.
            Assert.Equal(Color.Orange, Righe(lista)[1].ColorDocumento);
            pagina.ToolbarItems.Single(t => t.Text == "indietro").Activate();
            await a.AttendiPagina<HomePage>();
        }

        [Fact]
        public async Task RichiestaApertaInSolaLetturaConAnnullaSoloSeNuova()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var lista = Lista(await ApriAssenze(a));
            var dettaglio = await ApriRichiesta(a, lista, "000010");
            // The title is the resource prefix followed by the number, and ApriRichiesta relies on
            // that suffix.
            Assert.Equal(Properties.Resources.TitleRichiestaAssenza1 + "000010", dettaglio.Title);
            var tipo = dettaglio.FindByName<Picker>("tipoAssenzaPicker");
            Assert.Equal("ROL", ((Assenza)tipo.SelectedItem).Descrizione);
            Assert.False(tipo.IsEnabled);
            Assert.Equal(DateTime.Today.AddDays(3), dettaglio.FindByName<DatePicker>("dtInizio").Date);
            Assert.Equal(DateTime.Today.AddDays(3), dettaglio.FindByName<DatePicker>("dtFine").Date);
            // ROL is an hourly type, so the hours grid is shown.
            Assert.True(dettaglio.FindByName<Grid>("stackOre").IsVisible);
            Assert.Equal(new TimeSpan(9, 0, 0), dettaglio.FindByName<TimePicker>("timeInizio").Time);
            Assert.Equal(new TimeSpan(12, 0, 0), dettaglio.FindByName<TimePicker>("timeFine").Time);
            Assert.Equal("Visita specialistica", dettaglio.FindByName<Entry>("note").Text);
            Assert.False(dettaglio.FindByName<Button>("saveAssenza").IsVisible);
            Assert.True(dettaglio.FindByName<Button>("eliminaAssenza").IsVisible);
            // Returns to the list before tapping a second row of the same ListView.
            await dettaglio.Navigation.PopAsync();

            var confermata = await ApriRichiesta(a, lista, "000004");   // RA4 Ferie rifiutata
            Assert.Equal("Ferie", ((Assenza)confermata.FindByName<Picker>("tipoAssenzaPicker").SelectedItem).Descrizione);
            Assert.Equal(DateTime.Today.AddDays(-74), confermata.FindByName<DatePicker>("dtFine").Date);
            // Ferie has no hours, so the grid stays hidden, and a refused request offers no cancel
            // button.
            Assert.False(confermata.FindByName<Grid>("stackOre").IsVisible);
            Assert.False(confermata.FindByName<Button>("eliminaAssenza").IsVisible);
        }

        [Fact]
        public async Task NuovaRichiestaOrariaSalvataCompareInElenco()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var elenco = await ApriAssenze(a);
            var lista = Lista(elenco);
            // Waiting for the first load here means that 000022 appearing at row 0 later can only
            // come from the reload on return.
            await Ambiente.Attendi(() => Righe(lista).Count == 10);
            var nuova = await NuovaRichiesta(a, elenco);
            Assert.Equal(Properties.Resources.TitleRichiestaAssenza2, nuova.Title);
            var tipo = nuova.FindByName<Picker>("tipoAssenzaPicker");
            var ore = nuova.FindByName<Grid>("stackOre");
            Assert.Equal(6, tipo.ItemsSource.Count);
            Assert.False(ore.IsVisible);
            Scegli(tipo, "Ferie");
            Assert.False(ore.IsVisible);
            Scegli(tipo, "ROL");
            Assert.True(ore.IsVisible);
            nuova.FindByName<DatePicker>("dtInizio").Date = DateTime.Today.AddDays(30);
            // Moving the start to day +30 drags the end, which was earlier, to the same day.
            Assert.Equal(DateTime.Today.AddDays(30), nuova.FindByName<DatePicker>("dtFine").Date);
            nuova.FindByName<TimePicker>("timeInizio").Time = new TimeSpan(9, 0, 0);
            nuova.FindByName<TimePicker>("timeFine").Time = new TimeSpan(11, 0, 0);
            nuova.FindByName<Entry>("note").Text = "Dentista";
            nuova.FindByName<Button>("saveAssenza").SendClicked();

            // The server assigns 000022, and the alert quotes that number.
            await a.AttendiAvviso("Richiesta n. 000022 inserita correttamente");
            var salvata = a.Server.Store.Absences.Single(r => J.S(r, "numero") == "000022");
            Assert.Equal("D1", J.S(salvata["richiedente"], "id"));
            // The chosen ROL type is saved as type id A04, and the times are saved as hh:mm:ss
            // strings.
            Assert.Equal("A04", J.S(salvata["tipoAssenza"], "id"));
            Assert.Equal("09:00:00", J.S(salvata, "hhInizio"));
            Assert.Equal("11:00:00", J.S(salvata, "hhFine"));
            Assert.Equal("Dentista", J.S(salvata, "nota"));
            await a.AttendiPagina<GestioneAssenzePaginate>();
            await Ambiente.Attendi(() => Righe(lista).FirstOrDefault()?.Numero == "000022");
            var riga = Testi(lista.TemplatedItems[0]);
            Assert.Contains("Da Confermare", riga);
            Assert.Contains(DateTime.Today.AddDays(30).ToString("dd/MM/yyyy"), riga);
        }

        [Fact]
        public async Task ControlliDellaPaginaPrimaDiInviare()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var nuova = await NuovaRichiesta(a, await ApriAssenze(a));
            var salva = nuova.FindByName<Button>("saveAssenza");
            salva.SendClicked();
            await a.AttendiAvviso(Properties.Resources.AlertSelezTipoAss);

            Scegli(nuova.FindByName<Picker>("tipoAssenzaPicker"), "Permesso retribuito");
            nuova.FindByName<TimePicker>("timeInizio").Time = new TimeSpan(11, 0, 0);
            nuova.FindByName<TimePicker>("timeFine").Time = new TimeSpan(9, 0, 0);
            salva.SendClicked();
            // 11:00 to 09:00 on an hourly type fails the time check.
            await a.AttendiAvviso(Properties.Resources.AlertControlloOrario);

            // La fine prima dell'inizio non si può scegliere: i selettori la riportano all'inizio.
            var inizio = nuova.FindByName<DatePicker>("dtInizio");
            var fine = nuova.FindByName<DatePicker>("dtFine");
            inizio.Date = DateTime.Today.AddDays(40);
            fine.Date = DateTime.Today.AddDays(38);
            Assert.Equal(DateTime.Today.AddDays(40), fine.Date);
            Assert.DoesNotContain(a.Avvisi, x => x.Message == Properties.Resources.AlertControllaDate);
            // 15 is the number of absences before the test, so no attempt reached the store, and
            // the page has not been closed.
            Assert.Equal(15, a.Server.Store.Absences.Count);
            Assert.Same(nuova, a.Visibile);
        }

        [Fact]
        public async Task SalvataggioRifiutatoDalServerMostraIlMotivoENonSalva()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var nuova = await NuovaRichiesta(a, await ApriAssenze(a));
            Scegli(nuova.FindByName<Picker>("tipoAssenzaPicker"), "Ferie");
            nuova.FindByName<DatePicker>("dtInizio").Date = DateTime.Today.AddDays(12);   // dentro RA11 (+10..+14)
            nuova.FindByName<Button>("saveAssenza").SendClicked();
            // The alert text comes from the server and names the request that already covers the
            // date.
            await a.AttendiAvviso("Esiste già la richiesta n. 000011");
            Assert.Equal(15, a.Server.Store.Absences.Count);
        }

        [Fact]
        public async Task AnnullaUnaRichiestaNuovaLaMostraAnnullata()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            var lista = Lista(await ApriAssenze(a));
            var dettaglio = await ApriRichiesta(a, lista, "000011");
            dettaglio.FindByName<Button>("eliminaAssenza").SendClicked();
            await a.AttendiAvviso("Richiesta n. 000011 annullata");
            var ra11 = a.Server.Store.Absences.Single(r => J.S(r, "id") == "RA11");
            Assert.Equal(7, J.I(ra11, "codiceCondizione"));
            await a.AttendiPagina<GestioneAssenzePaginate>();
            // Waits for the row's condition and not just the page, because the list reloads
            // asynchronously after the return.
            await Ambiente.Attendi(() => Righe(lista).SingleOrDefault(r => r.Numero == "000011")?.CodiceCondizione == 7);
            var i = Righe(lista).FindIndex(r => r.Numero == "000011");
            Assert.Contains("Annullata da Portale", Testi(lista.TemplatedItems[i]));
            Assert.Equal(Color.Red, Righe(lista)[i].ColorDocumento);
        }

        // ---------- aiuti ----------

        private static async Task<MainPage> ApriDipendenteApp(Ambiente a)
        {
            // Starts the app, then waits for whichever comes first, the launcher or a MainPage.
            // When the launcher comes first, its "Dipendente App" entry is tapped.
            a.Avvia();
            // The cast to object lets ?? join two unrelated page types in a single wait.
            if (await Ambiente.Attendi(() => (object)(a.Visibile as LauncherPage) ?? (a.App.MainPage as MainPage)) is LauncherPage launcher)
            {
                var scelta = launcher.FindByName<ListView>("lstLauncher");
                // FindIndex gives -1 until the entry is loaded. Mapping -1 to null keeps Attendi
                // waiting, and a found index n is returned as int?.
                var i = await Ambiente.Attendi(() => scelta.ItemsSource.Cast<MenuHome>().ToList().FindIndex(m => m.Menu == "Dipendente App") is int n && n >= 0 ? (int?)n : null);
                scelta.NotifyRowTapped(i.Value);
            }
            return await Ambiente.Attendi(() => a.App.MainPage as MainPage);
        }

        private static async Task<GestioneAssenzePaginate> ApriAssenze(Ambiente a)
        {
            var main = await ApriDipendenteApp(a);
            var menu = main.Master.FindByName<ListView>("listView");
            // Same -1-to-null wait on the master menu, this time for the TitleAssenze item.
            var voce = await Ambiente.Attendi(() => menu.ItemsSource.Cast<MasterPageItem>().ToList().FindIndex(v => v.Title == Properties.Resources.TitleAssenze) is int n && n >= 0 ? (int?)n : null);
            menu.NotifyRowTapped(voce.Value);
            return await a.AttendiPagina<GestioneAssenzePaginate>();
        }

        private static async Task<AddAssenza> ApriRichiesta(Ambiente a, ListView lista, string numero)
        {
            // Waits until the row exists and its templated cell has been built, because
            // NotifyRowTapped takes an index into the cells.
            var i = await Ambiente.Attendi(() => Righe(lista).FindIndex(r => r.Numero == numero) is int n && n >= 0 && lista.TemplatedItems.Count > n ? (int?)n : null);
            lista.NotifyRowTapped(i.Value);
            // Accepts only an AddAssenza whose title ends with the number, so a detail page opened
            // earlier is not taken for this one.
            return await Ambiente.Attendi(() => a.Visibile is AddAssenza p && p.Title.EndsWith(numero) ? p : null);
        }

        private static async Task<AddAssenza> NuovaRichiesta(Ambiente a, GestioneAssenzePaginate elenco)
        {
            Viste(elenco).OfType<Button>().Single(b => b.Text == Properties.Resources.BtnRichiediAssenza).SendClicked();
            return await a.AttendiPagina<AddAssenza>();
        }

        /// <summary>
        /// A description not in the list gives -1, which leaves the picker with no selection.
        /// </summary>
        private static void Scegli(Picker tipo, string descrizione) =>
            tipo.SelectedIndex = tipo.ItemsSource.Cast<Assenza>().ToList().FindIndex(t => t.Descrizione == descrizione);

        /// <summary>
        /// Expects the page content to be a StackLayout with exactly one ListView child, and Single
        /// throws otherwise.
        /// </summary>
        private static ListView Lista(ContentPage pagina) => ((StackLayout)pagina.Content).Children.OfType<ListView>().Single();

        /// <summary>
        /// Gives an empty list while ItemsSource is still null, so waits can poll before the first
        /// load.
        /// </summary>
        private static List<WrapperRichiestaAssenza> Righe(ListView lista) =>
            (lista.ItemsSource?.Cast<WrapperRichiestaAssenza>() ?? Enumerable.Empty<WrapperRichiestaAssenza>()).ToList();

        private static List<string> Testi(object elemento) => Viste(elemento).OfType<Label>().Select(l => l.Text).ToList();

        // Le viste visibili sotto una pagina, una cella o una vista.
        private static IEnumerable<XView> Viste(object elemento)
        {
            // Cells and pages are unwrapped to their root view. Any other object that is not a
            // View yields nothing.
            var v = elemento is ViewCell c ? c.View : elemento is ContentPage p ? p.Content : elemento as XView;
            // A hidden view hides its whole subtree, so the recursion stops here and Testi never
            // sees labels such as the hours of a Ferie row.
            if (v == null || !v.IsVisible)
            {
                yield break;
            }
            yield return v;
            // Descends through layouts, ContentView and ScrollView, and treats every other view as
            // a leaf.
            IEnumerable<XView> figli = v is Layout<XView> l ? l.Children : v is ContentView cv ? new[] { cv.Content } : v is ScrollView s ? new[] { s.Content } : Enumerable.Empty<XView>();
            foreach (var figlio in figli)
            {
                foreach (var x in Viste(figlio))
                {
                    yield return x;
                }
            }
        }
    }
}
