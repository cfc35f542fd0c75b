/*
 * End-to-end tests of the QUASATO module. They drive real Xamarin.Forms pages against an
 * in-process server store, using employee D3 (aneri) or the two-module user mrossi. Each test
 * builds an Ambiente, may edit the store or turn on employee flags before activation through
 * CreaNeri, and starts the app. It then reads NFC tags, taps list rows and clicks buttons, and
 * asserts on the visible page, alerts, local SQLite rows, UserPreferences caches and the server's
 * stored JSON. The helpers chain: ApriQuasato waits for the home page, ApriServizio reads a tag
 * and waits for a fresh TimbratureQuasato with a set row count, and Tocca or ApriRimanda tap a row
 * chosen by work-order id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.Host;
using DipendenteAppCross.Quasato.View;
using DipendenteAppCross.Quasato.ViewModels;
using DipendenteServer;
using NdefLibrary.Ndef;
using Xamarin.Forms;
using Xunit;
using R = DipendenteAppCross.Properties.Resources;

namespace DipendenteAppCross.Tests
{
    /// <summary>
    /// The tests share static helpers but no instance state, and each one disposes its own Ambiente
    /// through await using.
    /// </summary>
    public class QuasatoTests
    {
        // aneri (D3) has only CONFPAI: the device opens MainPageQuasato straight away.
        static async Task<MainPageQuasato> ApriQuasato(Ambiente a)
        {
            // Waiting for HomePageQuasato before the type check lets the app replace its start
            // page first.
            a.Avvia();
            await a.AttendiPagina<HomePageQuasato>();
            // Assert.IsType both fails the test when the root page is something else, such as a
            // launcher, and returns the typed page.
            return Assert.IsType<MainPageQuasato>(a.App.MainPage);
        }

        static Task<Ambiente> CreaNeri(params string[] funzioniAttive)
        {
            // Passes no store hook, so only the listed flags are changed before activation.
            return CreaNeri(null, funzioniAttive);
        }

        static async Task<Ambiente> CreaNeri(Action<ServerStandIn> prima, params string[] funzioniAttive)
        {
            // Flags go into D3's "_flags" object before activation, so the device sees them at
            // login.
            var a = await Ambiente.Crea();
            foreach (var f in funzioniAttive)
            {
                ((JsonObject)a.Server.Store.Emp("D3")["_flags"])[f] = true;
            }
            // The hook runs after the flags are set, so it can still override one; a null hook
            // changes nothing.
            prima?.Invoke(a.Server);
            // Activation comes last, so every store edit above is already in place when the device
            // logs in.
            await a.Attiva("aneri", "Neri2026!");
            return a;
        }

        static void LeggiTag(string testo)
        {
            // Builds a one-record NDEF message whose Italian text record carries the service code,
            // for example "SRV001". The tests also send an empty text to reach the alert for an
            // unreadable tag.
            Piattaforma.Nfc.ReadTag(new NdefMessage { new NdefTextRecord { LanguageCode = "it", Text = testo } });
        }

        static async Task<List<OrdineDelGiorno>> OdgMostrati(TimbratureQuasato pagina, int quanti)
        {
            // The list is looked up once, but its ItemsSource is read again on every check,
            // because the page can replace it after loading.
            var lista = pagina.FindByName<ListView>("lstODGTimbratureQuasato");
            return await Ambiente.Attendi(() =>
            {
                // ItemsSource can still be null while the page is loading, and the
                // null-conditional keeps that case from throwing.
                var l = lista.ItemsSource?.Cast<OrdineDelGiorno>().ToList();
                // Returning null until the count equals quanti keeps the wait from ending on an
                // empty or earlier list. With quanti = 3, a list of 1 keeps waiting.
                return l != null && l.Count == quanti ? l : null;
            });
        }

        /// <summary>
        /// Depth-first, pre-order walk that yields the element before its children. It follows only
        /// page, layout, content-view and scroll-view content, so labels inside ListView cells are
        /// not reached.
        /// </summary>
        static IEnumerable<Element> Discendenti(Element e)
        {
            yield return e;
            IEnumerable<Element> figli = e switch
            {
                ContentPage p when p.Content != null => new Element[] { p.Content },
                Layout<Xamarin.Forms.View> l => l.Children,
                ContentView v when v.Content != null => new Element[] { v.Content },
                ScrollView s when s.Content != null => new Element[] { s.Content },
                _ => Enumerable.Empty<Element>(),
            };
            foreach (var f in figli)
            {
                foreach (var d in Discendenti(f))
                {
                    yield return d;
                }
            }
        }

        /// <summary>
        /// Buttons are matched by their exact text, taken from the resource strings. First throws
        /// when no button has that text, which fails the test.
        /// </summary>
        static Button Pulsante(Page pagina, string testo) =>
            Discendenti(pagina).OfType<Button>().First(b => b.Text == testo);

        // The menu: tapping its Home entry makes a new HomePageQuasato (every page start uploads stored clockings,
        // unless an upload is still under way).
        static async Task TornaAllaHome(Ambiente a, MainPageQuasato main)
        {
            // Waiting for the running upload to end first ensures that the new home page's start
            // does send the stored clockings.
            await Ambiente.Attendi(() => !SynchronitationService.getInstance().isSynchronizing);
            // The current page is kept so the wait below can tell a newly made HomePageQuasato
            // from one already on screen.
            var vecchia = a.Visibile;
            // Row 0 is the Home entry, the menu's only entry for D3.
            main.Master.FindByName<ListView>("listView").NotifyRowTapped(0);
            await Ambiente.Attendi(() => a.Visibile is HomePageQuasato && a.Visibile != vecchia);
        }

        // A tag read on the menu opens the service's list of today's work orders.
        static async Task<TimbratureQuasato> ApriServizio(Ambiente a, string tag, int quanti)
        {
            // Kept so a second tag read is seen as a new TimbratureQuasato even while an earlier
            // one is visible.
            var prima = a.Visibile;
            LeggiTag(tag);
            var pagina = await Ambiente.Attendi(() => a.Visibile is TimbratureQuasato t && t != prima ? t : null);
            // Also waits for exactly quanti rows: 1 for SRV001 online, 3 offline from the cache.
            await OdgMostrati(pagina, quanti);
            return pagina;
        }

        // Taps the work order in the service's list.
        static async Task<T> Tocca<T>(Ambiente a, TimbratureQuasato pagina, string idOdg) where T : Page
        {
            // The same row opens different pages by state. Before Inizia it opens
            // DettaglioQuasato, after Inizia DettaglioQuasatoEditabile, and after Termina
            // DettaglioQuasato again; hence the type parameter.
            var lista = pagina.FindByName<ListView>("lstODGTimbratureQuasato");
            // The row index is found by work-order id in the current ItemsSource, so the order of
            // the list does not matter.
            lista.NotifyRowTapped(lista.ItemsSource.Cast<OrdineDelGiorno>().ToList().FindIndex(o => o.IdOrdineGiorno == idOdg));
            return await a.AttendiPagina<T>();
        }

        static async Task<RimandaODGQuasato> ApriNonGestiti(Ambiente a, int quanti)
        {
            // Always goes through an SRV001 tag that shows one order online.
            var servizio = await ApriServizio(a, "SRV001", 1);
            servizio.FindByName<Button>("btnODGNonGestiti").SendClicked();
            var pagina = await a.AttendiPagina<RimandaODGQuasato>();
            var lista = pagina.FindByName<ListView>("lstODGRimanda");
            // Counts TemplatedItems, the built cells, rather than ItemsSource, so the rows exist
            // before a test taps one.
            await Ambiente.Attendi(() => lista.TemplatedItems.Count == quanti);
            return pagina;
        }

        static async Task<DettaglioRimandaOdgQuasato> ApriRimanda(Ambiente a, RimandaODGQuasato pagina, string idOdg)
        {
            var lista = pagina.FindByName<ListView>("lstODGRimanda");
            // Same id-to-index lookup as in Tocca, on the postponement list.
            lista.NotifyRowTapped(lista.ItemsSource.Cast<OrdineDelGiorno>().ToList().FindIndex(o => o.IdOrdineGiorno == idOdg));
            return await a.AttendiPagina<DettaglioRimandaOdgQuasato>();
        }

        [Fact]
        public async Task MenuQuasatoMostraUtenteAziendaHomeECaricaLeCacheOffline()
        {
            await using var a = await CreaNeri();
            // A stored clocking and a stored exception log exist before start-up, so the waits
            // below check that opening the module uploads both.
            DbHelper.InsertTimbrature(new TimbraturaDipendente
            {
                Id = "T-PRIMA", IdDipendente = "D3", NumBadge = "0003", CausaleTimbratura = "000", FlagEntrata = true,
                OrarioTimbratura = DateTime.UtcNow.AddHours(-1),
            });
            var eccezione = GeneralUtil.GetLogExeption("D3", "T10 eccezione salvata");
            DbHelper.InsertLogExeption(eccezione);
            var main = await ApriQuasato(a);

            var navigazione = Assert.IsType<NavigationPage>(main.Detail);
            Assert.IsType<HomePageQuasato>(navigazione.CurrentPage);
            var menu = Assert.IsType<MasterPageQuasato>(main.Master);
            Assert.Equal("Ciao Anna Neri", menu.FindByName<Label>("textTitolo").Text.Trim());
            Assert.Equal("Alfa Servizi srl", menu.FindByName<Label>("textAzienda").Text);
            // The launcher link stays hidden for a user with only the QUASATO module; compare the
            // mrossi test.
            Assert.False(menu.FindByName<Label>("lblLaunchScreen").IsVisible);
            var voci = menu.FindByName<ListView>("listView").ItemsSource.Cast<MasterPageItem>().ToList();
            Assert.Equal(new[] { R.TitleHomePage }, voci.Select(v => v.Title));

            // Clockings are looked up by id because the store also holds seeded ones.
            await Ambiente.Attendi(() => a.Server.Store.Clockings.Any(c => (string)c["id"] == "T-PRIMA"));
            await Ambiente.Attendi(() => a.Server.Store.ExceptionLogs.Any(c => J.S(c, "id") == eccezione.Id));
            // The activity-type cache is filled at start-up as well; 7 is the number of types the
            // server returns.
            var tipi = await Ambiente.Attendi(() => UserPreferences.LoadTipoAttivita());
            Assert.Equal(7, tipi.Count);
        }

        [Fact]
        public async Task ConEntrambiIModuliIlMenuRiportaAlLauncher()
        {
            // mrossi has both modules, so the app opens the launcher instead of the QUASATO menu.
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            a.Avvia();
            var launcher = await a.AttendiPagina<LauncherPage>();
            var moduli = launcher.FindByName<ListView>("lstLauncher");
            // Waits for both module cells before tapping, so FindIndex sees the full list.
            await Ambiente.Attendi(() => moduli.TemplatedItems.Count == 2);
            moduli.NotifyRowTapped(moduli.ItemsSource.Cast<MenuHome>().ToList().FindIndex(m => m.Menu == "QUASATO App"));
            await a.AttendiPagina<HomePageQuasato>();
            var menu = (MasterPageQuasato)((MainPageQuasato)a.App.MainPage).Master;

            var lancia = menu.FindByName<Label>("lblLaunchScreen");
            // Visible here because the user has more than one module.
            Assert.True(lancia.IsVisible);
            ((TapGestureRecognizer)lancia.GestureRecognizers[0]).SendTapped(lancia);
            await a.AttendiPagina<LauncherPage>();
            // The last used product is cleared, so the next start shows the launcher again.
            Assert.Null(UserPreferences.LoadUltimoProdottoUsato());
        }

        [Fact]
        public async Task LogoutDalMenuInviaLeTimbratureETornaAlLogin()
        {
            await using var a = await CreaNeri();
            var main = await ApriQuasato(a);
            // Inserted after the module is open, so its arrival on the server is checked as a
            // result of logging out.
            DbHelper.InsertTimbrature(new TimbraturaDipendente
            {
                Id = "T-LOGOUT", IdDipendente = "D3", NumBadge = "0003", CausaleTimbratura = "000", FlagEntrata = false,
                OrarioTimbratura = DateTime.UtcNow,
            });
            var esci = main.Master.FindByName<Label>("lblLogout");
            ((TapGestureRecognizer)esci.GestureRecognizers[0]).SendTapped(esci);

            await a.AttendiPagina<LoginPage>();
            await Ambiente.Attendi(() => a.Server.Store.Clockings.Any(c => (string)c["id"] == "T-LOGOUT"));
        }

        [Fact]
        public async Task HomeScaricaGliOdgDiOggiEDiceSeNonRiesce()
        {
            await using var a = await CreaNeri();
            var main = await ApriQuasato(a);
            var home = (HomePageQuasato)a.Visibile;
            var stato = home.FindByName<Label>("lblScaricamento");

            // The cache is read before the status label is checked, so the count comparison at the
            // end has a baseline.
            var cache = await Ambiente.Attendi(() => UserPreferences.LoadOdgsQuasato());
            await Ambiente.Attendi(() => stato.Text == R.LblDownLoaded);
            Assert.Contains(cache, o => o.IdOrdineGiorno == "O301" && o.Riga == "SRV001");
            Assert.Contains(cache, o => o.IdOrdineGiorno == "O302");

            // With the server stopped, the refresh must fail, show the "not downloaded" text and
            // leave the cached orders as they were.
            await a.Server.StopAsync();
            home.FindByName<Button>("btnRefresh").SendClicked();
            await Ambiente.Attendi(() => stato.Text == R.LblDownNot);
            Assert.Equal(cache.Count, UserPreferences.LoadOdgsQuasato().Count);
        }

        [Fact]
        public async Task HomeAvvisaQuandoIlServerHaUnaVersionePiuRecente()
        {
            // The company's versioneApp is raised before activation. The alert must name both that
            // version and the app's own.
            await using var a = await CreaNeri(s => s.Store.Company["versioneApp"] = "1.5.0");
            await ApriQuasato(a);

            var avviso = await a.AttendiAvviso(R.TitleUpdate);
            Assert.Contains("1.5.0", avviso.Message);
            Assert.Contains(Piattaforma.VersioneApp, avviso.Message);
        }

        [Fact]
        public async Task TagNfcSulMenuMostraGliOdgDiOggiDelServizio()
        {
            await using var a = await CreaNeri();
            await ApriQuasato(a);

            var pagina = await ApriServizio(a, "SRV001", 1);
            var odg = await OdgMostrati(pagina, 1);
            Assert.Equal("O301", odg[0].IdOrdineGiorno);
            // An order with no clockings yet is shown in bold with the "Non letto" status.
            Assert.Equal(FontAttributes.Bold, odg[0].FontAttributes);
            Assert.Equal("Non letto", odg[0].StatusOdg);
            Assert.False(pagina.FindByName<Label>("noOdg").IsVisible);

            // An empty tag text raises the missing-code alert and leaves the same page on screen.
            LeggiTag("");
            await a.AttendiAvviso(R.LblNoTimbratura);
            Assert.Same(pagina, a.Visibile);

            LeggiTag("SRV003");
            // SRV003 has no orders today, so a new, empty page appears with its noOdg label shown.
            var vuota = await Ambiente.Attendi(() => a.Visibile is TimbratureQuasato t && t != pagina ? t : null);
            await Ambiente.Attendi(() => vuota.FindByName<Label>("noOdg").IsVisible);
            Assert.Empty(vuota.FindByName<ListView>("lstODGTimbratureQuasato").TemplatedItems);
        }

        [Fact]
        public async Task TagNfcSenzaReteMostraGliOdgDallaCacheColoratiPerStato()
        {
            await using var a = await CreaNeri(s =>
            {
                // One entry and one exit on O301 before activation mark it as both started and
                // ended in the cache that the app downloads.
                s.Store.OdgById("O301")["countTimbraturaEntrata"] = 1;
                s.Store.OdgById("O301")["countTimbraturaUscita"] = 1;
            });
            await ApriQuasato(a);
            await Ambiente.Attendi(() => UserPreferences.LoadOdgsQuasato());

            // The offline variable is set before the server stops. The tag read then fills the
            // list from the cache, which holds three orders where the online SRV001 read showed
            // one.
            Environment.SetEnvironmentVariable("DIPENDENTE_OFFLINE", "1");
            await a.Server.StopAsync();
            var pagina = await ApriServizio(a, "SRV001", 3);
            var odg = await OdgMostrati(pagina, 3);
            // Ids are sorted before comparing, so the check does not depend on the order of the
            // list.
            Assert.Equal(new[] { "O105", "O202", "O301" }, odg.Select(o => o.IdOrdineGiorno).OrderBy(x => x));
            var celle = pagina.FindByName<ListView>("lstODGTimbratureQuasato").TemplatedItems;
            // The first label of each cell carries the state colour. Cells follow ItemsSource
            // order, so indices from odg line up with colori.
            var colori = celle.Select(c => ((Label)((StackLayout)((ViewCell)c).View).Children[0]).TextColor).ToList();
            // O301, with an entry and an exit, is green, while O105, with neither, is not.
            Assert.Equal(Color.Green, colori[odg.FindIndex(o => o.IdOrdineGiorno == "O301")]);
            Assert.NotEqual(Color.Green, colori[odg.FindIndex(o => o.IdOrdineGiorno == "O105")]);
        }

        [Fact]
        public async Task IniziaSuUnOdgRegistraLEntrataCheVieneInviata()
        {
            await using var a = await CreaNeri();
            var main = await ApriQuasato(a);
            await Ambiente.Attendi(() => UserPreferences.LoadOdgsQuasato());
            var servizio = await ApriServizio(a, "SRV001", 1);
            var dettaglio = await Tocca<DettaglioQuasato>(a, servizio, "O301");
            Assert.Equal(R.TitleDettaglioODGQuasato, dettaglio.Title);
            var testi = Discendenti(dettaglio).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Contains(R.LblDescrizioneQuasato, testi);
            Assert.Contains(dettaglio.Odg.Descrizione, testi);
            // The time range is shown exactly as "13:00 -17:00 ", with its odd spacing and
            // trailing space.
            Assert.Contains("13:00 -17:00 ", testi);

            Pulsante(dettaglio, R.BtnInizia).SendClicked();
            await a.AttendiAvviso(R.AlertODGAvviato);
            await a.AttendiPagina<TimbratureQuasato>();
            // Exactly one local row exists, the entry for O301 tagged with SRV001. It has no
            // latitude because CreaNeri turned on no GPS flag here.
            var entrata = Assert.Single(DbHelper.SelectTimbrature());
            Assert.True(entrata.FlagEntrata);
            Assert.Equal("O301", entrata.IdOdgAssociato);
            Assert.Equal("SRV001", entrata.NumServizio);
            Assert.Null(entrata.Latitudine);
            Assert.NotNull(UserPreferences.LoadDataInizioServizio());
            // The cached order's entry count rises to 1 locally, before any upload.
            Assert.Equal(1, UserPreferences.LoadOdgsQuasato().Single(o => o.IdOrdineGiorno == "O301").CountTimbraturaEntrata);

            // Going home triggers the upload, and the server's count and the clocking's _idOdg
            // then confirm it.
            await TornaAllaHome(a, main);
            await Ambiente.Attendi(() => J.I(a.Server.Store.OdgById("O301"), "countTimbraturaEntrata") == 1);
            var inviata = a.Server.Store.Clockings.Single(c => J.S(c, "id") == entrata.Id);
            Assert.Equal("O301", J.S(inviata, "_idOdg"));
        }

        [Fact]
        public async Task ConOpe17LEntrataPortaLaPosizioneOAvvisaSenzaFix()
        {
            // OPE17 turns on position capture. No GPS value is set yet, so the first start warns
            // about the missing fix and then starts anyway.
            await using var a = await CreaNeri("OPE17");
            await ApriQuasato(a);
            var servizio = await ApriServizio(a, "SRV001", 1);

            Pulsante(await Tocca<DettaglioQuasato>(a, servizio, "O301"), R.BtnInizia).SendClicked();
            await a.AttendiAvviso(R.AlertErrorAcquisizioneGps);
            await a.AttendiAvviso(R.AlertODGAvviato);
            await a.AttendiPagina<TimbratureQuasato>();
            // The only local row so far has no latitude.
            Assert.Null(Assert.Single(DbHelper.SelectTimbrature()).Latitudine);

            // The value "45.4642,9.19" is split into latitude "45.4642" and longitude "9.19".
            Environment.SetEnvironmentVariable("DIPENDENTE_GPS", "45.4642,9.19");
            Pulsante(await Tocca<DettaglioQuasato>(a, servizio, "O301"), R.BtnInizia).SendClicked();
            // Picks the second clocking, the only one that has a position.
            var conPosizione = await Ambiente.Attendi(() => DbHelper.SelectTimbrature().FirstOrDefault(t => t.Latitudine != null));
            Assert.Equal("45.4642", conPosizione.Latitudine);
            Assert.Equal("9.19", conPosizione.Longitudine);
        }

        [Fact]
        public async Task AttivitaExtraDalDettaglioVieneSalvataSullOdgDelServer()
        {
            // Sets OPE11 to false in D3's store flags before activation.
            await using var a = await CreaNeri(s => ((JsonObject)s.Store.Emp("D3")["_flags"])["OPE11"] = false);
            await ApriQuasato(a);
            var servizio = await ApriServizio(a, "SRV001", 1);
            var dettaglio = await Tocca<DettaglioQuasato>(a, servizio, "O301");

            Pulsante(dettaglio, R.LblAddAttExtra).SendClicked();
            var extra = await a.AttendiPagina<AddAttivitaExtra>();
            var tipi = extra.FindByName<Picker>("tipoAttivitaPicker");
            // The picker lists the same 7 activity types as the cache.
            Assert.Equal(7, tipi.Items.Count);
            tipi.SelectedIndex = tipi.Items.IndexOf("Pulizia vetri");
            extra.FindByName<Button>("saveExtra").SendClicked();
            // The confirmation text names the chosen type.
            await a.AttendiAvviso("Attività Pulizia vetri aggiunta");
            // Saving returns to the same detail page instance, not a new one.
            Assert.Same(dettaglio, await a.AttendiPagina<DettaglioQuasato>());

            var attivita = a.Server.Store.OdgById("O301")["lstAttivita"].AsArray();
            // The server records the extra activity as TAT4 for D3 on O301.
            Assert.Contains(attivita, x => J.S(x, "idTipoAttivita") == "TAT4" && J.S(x, "idDipendente") == "D3");
            // A new tag read downloads the order again, so its activity list now includes the
            // extra.
            var dinuovo = await ApriServizio(a, "SRV001", 1);
            var odg = (await OdgMostrati(dinuovo, 1))[0];
            Assert.Contains(odg.LstAttivita, x => x.Descrizione == "Pulizia vetri");
        }

        [Fact]
        public async Task SenzaReteIniziaETerminaRegistranoLUscitaConAttivitaExtraENota()
        {
            // OPE2, OPE3 and OPE17 are on and a GPS value is set, so both clockings carry a
            // position.
            await using var a = await CreaNeri("OPE2", "OPE3", "OPE17");
            Environment.SetEnvironmentVariable("DIPENDENTE_GPS", "45.4642,9.19");
            var main = await ApriQuasato(a);
            // Both caches must be filled before going offline, because the offline pages read the
            // orders and activity types from them.
            await Ambiente.Attendi(() => UserPreferences.LoadOdgsQuasato());
            await Ambiente.Attendi(() => UserPreferences.LoadTipoAttivita());
            Environment.SetEnvironmentVariable("DIPENDENTE_OFFLINE", "1");
            var servizio = await ApriServizio(a, "SRV001", 3);
            Pulsante(await Tocca<DettaglioQuasato>(a, servizio, "O301"), R.BtnInizia).SendClicked();
            await a.AttendiAvviso(R.AlertODGAvviato);
            await a.AttendiPagina<TimbratureQuasato>();
            // After Inizia, tapping the same row opens the editable page.
            var uscita = await Tocca<DettaglioQuasatoEditabile>(a, servizio, "O301");

            var attivita = uscita.FindByName<ListView>("multipleSelection");
            // The order's 3 activities and the 7 types load from the cache. Adding the extra below
            // makes 4 activities.
            await Ambiente.Attendi(() => attivita.TemplatedItems.Count == 3);
            var tipi = uscita.FindByName<Picker>("tipoAttivitaPicker");
            await Ambiente.Attendi(() => tipi.Items.Count == 7);
            tipi.SelectedIndex = tipi.Items.IndexOf("Pulizia vetri");
            Pulsante(uscita, R.LblAddAttExtra).SendClicked();
            await a.AttendiAvviso("Attività extra salvata");
            await Ambiente.Attendi(() => attivita.TemplatedItems.Count == 4);

            // Switching switchAll off clears every activity switch, so only the two turned on next
            // are marked done.
            uscita.FindByName<Switch>("switchAll").IsToggled = false;
            Assert.All(attivita.TemplatedItems, c => Assert.False(((SwitchCell)c).On));
            var celle = attivita.TemplatedItems.Cast<SwitchCell>().ToList();
            celle.First(c => c.Text == "Pulizia pavimenti").On = true;
            celle.First(c => c.Text == "Pulizia vetri").On = true;
            uscita.FindByName<Entry>("noteOdg").Text = "Bagni chiusi per lavori";
            // The end button shows the Termina text before it is pressed.
            Assert.Equal(R.BtnTermina, uscita.FindByName<Button>("btFine").Text);
            uscita.FindByName<Button>("btFine").SendClicked();
            await a.AttendiAvviso(R.LblExit);
            await a.AttendiPagina<TimbratureQuasato>();
            var chiuso = await Tocca<DettaglioQuasato>(a, servizio, "O301");
            // Once ended, the order's detail no longer shows the start section.
            Assert.False(chiuso.FindByName<StackLayout>("stackInizia").IsVisible);

            // Clearing the offline variable and going home uploads the stored exit together with
            // its note and activities.
            Environment.SetEnvironmentVariable("DIPENDENTE_OFFLINE", null);
            await TornaAllaHome(a, main);
            var odg = a.Server.Store.OdgById("O301");
            await Ambiente.Attendi(() => J.I(odg, "countTimbraturaUscita") == 1);
            Assert.Equal("Bagni chiusi per lavori", J.S(odg, "nota"));
            // Only the two activities turned on come back with flEseguito, sorted for comparison.
            var svolte = odg["lstAttivita"].AsArray().Where(x => J.B(x, "flEseguito")).Select(x => J.S(x, "descrizione"));
            Assert.Equal(new[] { "Pulizia pavimenti", "Pulizia vetri" }, svolte.OrderBy(x => x));
            // A done activity also gets a timeInizio.
            Assert.NotNull(J.L(odg["lstAttivita"].AsArray().First(x => J.S(x, "descrizione") == "Pulizia pavimenti"), "timeInizio"));
            var timbratura = a.Server.Store.Clockings.Single(c => !J.B(c, "flagEntrata") && J.S(c, "_idOdg") == "O301");
            Assert.Equal("45.4642", J.S(timbratura, "latitudine"));
        }

        [Fact]
        public async Task IniziaETerminaCheNonSalvanoLaTimbraturaAvvisanoELascianoRiprovare()
        {
            await using var a = await CreaNeri("OPE2");
            await ApriQuasato(a);
            await Ambiente.Attendi(() => UserPreferences.LoadOdgsQuasato());
            var servizio = await ApriServizio(a, "SRV001", 3);
            var entrata = await Tocca<DettaglioQuasato>(a, servizio, "O301");
            // Opens a direct connection to the app's SQLite database so the test can add a
            // trigger.
            var db = new SQLiteDb().GetConnection();
            // The trigger aborts every insert into TimbraturaDipendente, so saving a clocking
            // fails at the database.
            const string pieno = "CREATE TRIGGER pieno BEFORE INSERT ON TimbraturaDipendente BEGIN SELECT RAISE(ABORT, 'disco pieno'); END";
            await db.ExecuteAsync(pieno);
            Pulsante(entrata, R.BtnInizia).SendClicked();
            // The failed save shows a generic problem alert and leaves the detail page on screen.
            await a.AttendiAvviso("Si è verificato un problema");
            Assert.Same(entrata, a.Visibile);

            // Once the trigger is dropped, the same button works and the order starts.
            await db.ExecuteAsync("DROP TRIGGER pieno");
            Pulsante(entrata, R.BtnInizia).SendClicked();
            await a.AttendiAvviso(R.AlertODGAvviato);
            await a.AttendiPagina<TimbratureQuasato>();
            var uscita = await Tocca<DettaglioQuasatoEditabile>(a, servizio, "O301");
            var modello = (AttivitaMobileViewModel)uscita.BindingContext;
            // Waits until the view model has loaded its activity types, so Termina is pressed on a
            // ready page.
            await Ambiente.Attendi(() => !modello.IsLoading && modello.LstTipoAttivita != null);

            // The recorded alerts are cleared so the next problem alert must be a new one, not the
            // one already seen.
            a.Avvisi.Clear();
            await db.ExecuteAsync(pieno);
            uscita.FindByName<Button>("btFine").SendClicked();
            await a.AttendiAvviso("Si è verificato un problema");
            await Ambiente.Attendi(() => !modello.IsLoading);
            Assert.Same(uscita, a.Visibile);
            // The failed Termina saved no exit row; only the entry exists.
            Assert.DoesNotContain(DbHelper.SelectTimbrature(), t => !t.FlagEntrata);

            await db.ExecuteAsync("DROP TRIGGER pieno");
            uscita.FindByName<Button>("btFine").SendClicked();
            await a.AttendiAvviso(R.LblExit);
            await a.AttendiPagina<TimbratureQuasato>();
            // After the trigger is dropped, the retry stores the exit for O301.
            Assert.Contains(DbHelper.SelectTimbrature(), t => !t.FlagEntrata && t.IdOdgAssociato == "O301");
        }

        [Fact]
        public async Task OdgExtraInviatoTornaNellaListaDelServizio()
        {
            await using var a = await CreaNeri();
            await ApriQuasato(a);
            var servizio = await ApriServizio(a, "SRV001", 1);

            servizio.FindByName<Button>("btnExtra").SendClicked();
            var extra = await a.AttendiPagina<AddOdgExtra>();
            Assert.Equal(R.TitleAddODGExtra, extra.Title);
            Assert.Contains(R.LblTipoRichODGExtra, Discendenti(extra).OfType<Label>().Select(l => l.Text));
            // Start 18:00 and end 20:30 must arrive on the server as "18:00" and "20:30".
            extra.FindByName<TimePicker>("timeInizio").Time = new TimeSpan(18, 0, 0);
            extra.FindByName<TimePicker>("timeFine").Time = new TimeSpan(20, 30, 0);
            // The note holds braces, an ampersand and a hash, and must be stored unchanged.
            extra.FindByName<Entry>("note").Text = "Richiesta del cliente {sala B} & uffici #2";
            extra.FindByName<Button>("saveOdgExtra").SendClicked();
            await a.AttendiAvviso("Ordine del giorno extra inserito correttamente");
            await a.AttendiPagina<TimbratureQuasato>();

            // The new order is the only one in the store flagged flExtra.
            var nuovo = a.Server.Store.Odg.Single(o => J.B(o, "flExtra"));
            Assert.Equal("18:00", J.S(nuovo, "hhInizio"));
            Assert.Equal("20:30", J.S(nuovo, "hhFine"));
            Assert.Equal("Richiesta del cliente {sala B} & uffici #2", J.S(nuovo, "nota"));
            // Reading SRV001 again now shows 2 rows, O301 and the extra.
            var odg = await OdgMostrati(await ApriServizio(a, "SRV001", 2), 2);
            Assert.Contains(odg, o => o.FlExtra && o.IdOrdineGiorno == J.S(nuovo, "idOrdineGiorno"));
        }

        [Fact]
        public async Task RimandaUnOdgNonGestitoLoToglieDallaLista()
        {
            await using var a = await CreaNeri();
            var main = await ApriQuasato(a);
            var nonGestiti = await ApriNonGestiti(a, 6);
            var idOdg = nonGestiti.FindByName<ListView>("lstODGRimanda").ItemsSource.Cast<OrdineDelGiorno>().Select(o => o.IdOrdineGiorno);
            // The six orders not yet handled come in this server order.
            Assert.Equal(new[] { "O101", "O206", "O113", "O105", "O202", "O301" }, idOdg);

            var dettaglio = await ApriRimanda(a, nonGestiti, "O301");
            var stati = dettaglio.FindByName<ListView>("lstAttivita").TemplatedItems;
            // The postponement detail lists O301's 3 activities.
            Assert.Equal(3, stati.Count);
            Assert.Contains(Discendenti(dettaglio).OfType<Label>(), l => l.Text == "13:00 -17:00 ");
            dettaglio.FindByName<Button>("btRimanda").SendClicked();
            await a.AttendiAvviso(R.AlertODGRimandatoOK);
            // Postponing returns the detail navigation stack to the home page.
            await Ambiente.Attendi(() => ((NavigationPage)main.Detail).CurrentPage is HomePageQuasato);
            Assert.True(J.B(a.Server.Store.OdgById("O301"), "_rimandato"));

            // Opened again, the list drops from 6 to 5 without O301.
            var dopo = await ApriNonGestiti(a, 5);
            Assert.DoesNotContain(dopo.FindByName<ListView>("lstODGRimanda").ItemsSource.Cast<OrdineDelGiorno>(), o => o.IdOrdineGiorno == "O301");
        }

        [Fact]
        public async Task RimandaUnOdgGiaAvviatoMostraIlMessaggioDelServer()
        {
            await using var a = await CreaNeri();
            await ApriQuasato(a);
            var dettaglio = await ApriRimanda(a, await ApriNonGestiti(a, 6), "O105");
            // The entry count is raised on the server after the detail opened, so the server
            // refuses the postponement.
            a.Server.Store.OdgById("O105")["countTimbraturaEntrata"] = 1;

            dettaglio.FindByName<Button>("btRimanda").SendClicked();
            // The alert shows the server's own refusal text, and the page stays.
            await a.AttendiAvviso("L'ordine del giorno è già stato avviato");
            Assert.Same(dettaglio, a.Visibile);
            Assert.False(J.B(a.Server.Store.OdgById("O105"), "_rimandato"));
        }
    }
}
