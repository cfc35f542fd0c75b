/*
 * End-to-end tests of clocking in and out in the main module for lbianchi, online and offline.
 * Results are checked against uploaded server clockings and the local SQLite tables. Tests reach
 * the Timbrature or TimbratureOffline page through the side menu with ApriVoce, or by reading an
 * NFC service tag, then press Entra or Esci and wait through Caricata for the matching clocking on
 * the server. Offline cases set DIPENDENTE_OFFLINE and may stop the server, then check that rows
 * stay local until a start reaches a server and are deleted once it confirms them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DipendenteAppCross.Core.Interface;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteAppCross.Host;
using DipendenteAppCross.Quasato.View;
using NdefLibrary.Ndef;
using Xamarin.Forms;
using Xunit;
using R = DipendenteAppCross.Properties.Resources;
using Timbrature = DipendenteAppCross.View.Timbrature;

namespace DipendenteAppCross.Tests
{
    // lbianchi (D2, badge 0002) opens MainPage straight away and has OPE17 (GPS) on; today's work order O202 on SRV001.
    public class TimbratureTests
    {
        /// <summary>
        /// Credentials of D2, used by every test in this class.
        /// </summary>
        const string Utente = "lbianchi", Password = "Bianchi2026!";

        [Fact]
        public async Task EntraEdEsciOnlineMostranoGliOdgESalvanoLaTimbraturaConPosizione()
        {
            await using var a = await Ambiente.Crea(Utente, Password);
            // The GPS value is set before start-up; its two parts come back as the latitude and
            // longitude strings.
            Environment.SetEnvironmentVariable("DIPENDENTE_GPS", "45.4642,9.19");
            a.Avvia();
            var pagina = await ApriVoce<Timbrature>(a);
            // Returns null until ItemsSource is set, so the list read is the loaded one.
            var odg = await Ambiente.Attendi(() => pagina.FindByName<ListView>("lstODGTimbrature").ItemsSource?.Cast<OrdineDelGiorno>().ToList());
            Assert.Equal("O202", Assert.Single(odg).IdOrdineGiorno);
            pagina.FindByName<Entry>("entryCausaleTimbratura").Text = "MAL";
            pagina.FindByName<Entry>("entryNotaTimbratura").Text = "Arrivo in ritardo";
            pagina.FindByName<Button>("btnEntra").SendClicked();
            await a.AttendiAvviso(R.LblEnter);
            await a.AttendiPagina<HomePage>();
            // Caricata skips seeded clockings, so this is the entry just made.
            var entrata = await Caricata(a, t => (bool)t["flagEntrata"]);
            Assert.Equal("D2", (string)entrata["idDipendente"]);
            Assert.Equal("0002", (string)entrata["numBadge"]);
            Assert.Equal("MAL", (string)entrata["causaleTimbratura"]);
            Assert.Equal("Arrivo in ritardo", (string)entrata["notaTimbratura"]);
            Assert.Equal("45.4642", (string)entrata["latitudine"]);
            Assert.Equal("9.19", (string)entrata["longitudine"]);
            // The device identifier is sent both as the badge reader code and as the IMEI.
            var dispositivo = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            Assert.Equal(dispositivo, (string)entrata["codLettoreBadge"]);
            Assert.Equal(dispositivo, (string)entrata["codiceImei"]);

            pagina = await ApriVoce<Timbrature>(a);
            await Ambiente.Attendi(() => !SynchronitationService.getInstance().isSynchronizing);   // il server ha l'entrata, l'app ne attende ancora la risposta
            pagina.FindByName<Button>("btnEsci").SendClicked();
            await a.AttendiAvviso(R.LblExit);
            var uscita = await Caricata(a, t => !(bool)t["flagEntrata"]);
            // An exit with no cause typed is sent with cause "000".
            Assert.Equal("000", (string)uscita["causaleTimbratura"]);
            await a.AttendiPagina<HomePage>();
            // Once both clockings are confirmed, the local table is empty.
            await Ambiente.Attendi(() => DbHelper.SelectTimbrature().Count == 0);
        }

        [Fact]
        public async Task ConOpe20TimbratureScaricaGliOdgDelGiornoPerLoffline()
        {
            await using var a = await Ambiente.Crea();
            ((JsonObject)a.Server.Store.Emp("D2")["_flags"])["OPE20"] = true;
            await a.Attiva(Utente, Password);
            a.Avvia();
            // No order cache exists before the Timbrature page is opened.
            Assert.Null(UserPreferences.LoadOdgsQuasato());
            await ApriVoce<Timbrature>(a);
            var salvati = await Ambiente.Attendi(() => UserPreferences.LoadOdgsQuasato());
            Assert.Contains(salvati, o => o.IdOrdineGiorno == "O202");
            // Only today's orders for the user are cached: O202 is there and O203 is not.
            Assert.DoesNotContain(salvati, o => o.IdOrdineGiorno == "O203");
        }

        // Jobs 2 and 5, and the upload branch "server unreachable, then reachable": the clocking and the logs
        // stored while no server answers stay in the local database and go with the next start that reaches one.
        [Fact]
        public async Task OfflineLaTimbraturaRestaInLocaleEParteAlRiavvioCheRaggiungeIlServer()
        {
            string cartella, id;
            await using (var a = await Ambiente.Crea(Utente, Password))
            {
                // The folder is kept so the second Ambiente can be created on it and reuse this
                // run's local data.
                cartella = a.Cartella;
                Environment.SetEnvironmentVariable("DIPENDENTE_GPS", "45.4642,9.19");
                Environment.SetEnvironmentVariable("DIPENDENTE_OFFLINE", "1");
                // With the offline variable set and the server stopped, the Timbrature menu entry
                // opens TimbratureOffline.
                await a.Server.StopAsync();
                a.Avvia();
                var pagina = await ApriVoce<TimbratureOffline>(a);
                pagina.FindByName<Entry>("entryCausaleTimbratura").Text = "TRA";
                pagina.FindByName<Button>("btnEsci").SendClicked();
                await a.AttendiAvviso(R.LblExit);
                await a.AttendiPagina<HomePage>();
                // Waits until at least one local row exists, then requires exactly one.
                var locale = Assert.Single(await Ambiente.Attendi(() => DbHelper.SelectTimbrature() is { Count: > 0 } l ? l : null));
                Assert.Equal("TRA", locale.CausaleTimbratura);
                Assert.False(locale.FlagEntrata);
                Assert.Equal("D2", locale.IdDipendente);
                id = locale.Id;
                // The failed upload also stored an exception log, which must travel with the next
                // start.
                await Ambiente.Attendi(() => DbHelper.SelectLogExeptions().Count > 0);
                Esci(a);
                await a.AttendiPagina<LoginPage>();
                // Logout writes a LOGOUT log locally, and the clocking is still absent from the
                // server.
                await Ambiente.Attendi(() => DbHelper.SelectLogApps().Any(l => l.TipoOperazione == "LOGOUT"));
                Assert.DoesNotContain(a.Server.Store.Clockings, t => (string)t["id"] == id);
            }

            // Same credentials and folder, with a server that answers this time.
            await using var b = await Ambiente.Crea(Utente, Password, cartella);
            b.Avvia();
            await Ambiente.Attendi(() => b.Server.Store.Clockings.Any(t => (string)t["id"] == id));
            await Ambiente.Attendi(() => b.Server.Store.Logs.Any(l => (string)l["tipoOperazione"] == "LOGOUT" && (string)l["utenteDispositivo"] == "D2"));
            await Ambiente.Attendi(() => b.Server.Store.ExceptionLogs.Count > 0);
            // After the server confirms them, the local clocking, app-log and exception-log tables
            // are all empty.
            await Ambiente.Attendi(() => DbHelper.SelectTimbrature().Count == 0 && DbHelper.SelectLogApps().Count == 0 && DbHelper.SelectLogExeptions().Count == 0);
        }

        [Fact]
        public async Task TagNfcOfflineTimbraSulServizioEOnlineRifiutaUnCodiceInesistente()
        {
            await using var a = await Ambiente.Crea(Utente, Password);
            Environment.SetEnvironmentVariable("DIPENDENTE_GPS", "45.4642,9.19");
            a.Avvia();
            await Ambiente.Attendi(() => a.App.MainPage as MainPage);
            await a.AttendiPagina<HomePage>();
            // Online, an unknown service code is rejected with an alert and the home page stays.
            LeggiTag("SRV999");
            await a.AttendiAvviso("Codice servizio inesistente");
            Assert.IsType<HomePage>(a.Visibile);

            Environment.SetEnvironmentVariable("DIPENDENTE_OFFLINE", "1");
            LeggiTag("SRV001");
            // Offline, the code is accepted with a warning that it cannot be checked, and the
            // offline page opens.
            await a.AttendiAvviso("non sarà possibile verificare l'esistenza del codice del servizio");
            var pagina = await a.AttendiPagina<TimbratureOffline>();
            pagina.FindByName<Button>("btnEntra").SendClicked();
            await a.AttendiAvviso(R.LblEnter);
            await a.AttendiPagina<HomePage>();
            // The offline variable does not stop the server here, so the entry is uploaded. The
            // server links it to O202 and counts one entry on that order.
            var t = await Caricata(a, x => (string)x["numServizio"] == "SRV001");
            Assert.True((bool)t["flagEntrata"]);
            Assert.Equal("O202", (string)t["_idOdg"]);
            Assert.Equal(1, (int)a.Server.Store.OdgById("O202")["countTimbraturaEntrata"]);
        }

        // Upload branch "server confirms part of the list": a service code read offline that the server does not
        // know is not confirmed and stays on the device; the one confirmed in the same list is deleted locally.
        [Fact]
        public async Task IlServerConfermaSoloParteDellaListaELeAltreRestanoInLocale()
        {
            await using var a = await Ambiente.Crea(Utente, Password);
            Environment.SetEnvironmentVariable("DIPENDENTE_GPS", "45.4642,9.19");
            Environment.SetEnvironmentVariable("DIPENDENTE_OFFLINE", "1");
            a.Avvia();
            await a.AttendiPagina<HomePage>();
            LeggiTag("SRV999");
            // Offline, the unknown code SRV999 still opens the page and the entry is stored
            // locally.
            var pagina = await a.AttendiPagina<TimbratureOffline>();
            pagina.FindByName<Button>("btnEntra").SendClicked();
            await a.AttendiPagina<HomePage>();
            var sconosciuta = Assert.Single(await Ambiente.Attendi(() => DbHelper.SelectTimbrature() is { Count: > 0 } l ? l : null));

            pagina = await ApriVoce<TimbratureOffline>(a);
            await Ambiente.Attendi(() => !SynchronitationService.getInstance().isSynchronizing);   // l'invio in corso finisce, il prossimo porta la nuova
            pagina.FindByName<Button>("btnEntra").SendClicked();
            await a.AttendiPagina<HomePage>();
            // The second entry, made from the menu, carries no service code and is the one the
            // server confirms.
            var confermata = await Caricata(a, t => (string)t["numServizio"] == null);
            // Exactly one local row remains, the SRV999 entry the server did not accept.
            var rimaste = await Ambiente.Attendi(() => DbHelper.SelectTimbrature() is { Count: 1 } l ? l : null);
            Assert.Equal(sconosciuta.Id, rimaste[0].Id);
            Assert.NotEqual(sconosciuta.Id, (string)confermata["id"]);
            Assert.DoesNotContain(a.Server.Store.Clockings, t => (string)t["id"] == sconosciuta.Id);
        }

        [Fact]
        public async Task SenzaFixGpsAvvisaETimbraSenzaPosizione()
        {
            await using var a = await Ambiente.Crea(Utente, Password);
            // No GPS value is set in this test, so the app finds no fix.
            a.Avvia();
            var pagina = await ApriVoce<Timbrature>(a);
            pagina.FindByName<Button>("btnEntra").SendClicked();
            await a.AttendiAvviso(R.AlertErrorAcquisizioneGps);
            await a.AttendiAvviso(R.LblEnter);
            // The entry is still sent, with null latitude and longitude.
            var t = await Caricata(a, x => (bool)x["flagEntrata"]);
            Assert.Null((string)t["latitudine"]);
            Assert.Null((string)t["longitudine"]);
            // The GPS progress area is hidden again after the failed capture.
            Assert.False(pagina.FindByName<StackLayout>("stackAcquisizioneGPS").IsVisible);
        }

        // ---------- aiuti ----------

        static async Task<T> ApriVoce<T>(Ambiente a, string titolo = null) where T : Page
        {
            // Waits until the root is the main module's MainPage.
            var main = await Ambiente.Attendi(() => a.App.MainPage as MainPage);
            var lista = main.Master.FindByName<ListView>("listView");
            // The lambda gives null while ItemsSource is null or the title is missing, where
            // FindIndex returns -1. When the wait ends, i holds a valid row index; the default
            // title is the Timbrature entry.
            var i = await Ambiente.Attendi(() => lista.ItemsSource?.Cast<MasterPageItem>().ToList().FindIndex(v => v.Title == (titolo ?? R.TitleTimbrature)) is int n && n >= 0 ? (int?)n : null);
            lista.NotifyRowTapped(i.Value);
            return await a.AttendiPagina<T>();
        }

        static void Esci(Ambiente a)
        {
            var main = (MainPage)a.App.MainPage;
            // Runs the logout command directly instead of a simulated tap. Single requires the
            // label to have exactly one TapGestureRecognizer.
            main.Master.FindByName<Label>("lblLogout").GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command.Execute(null);
        }

        static void LeggiTag(string testo)
        {
            // Builds a one-record Italian NDEF text message whose text is the service code.
            Piattaforma.Nfc.ReadTag(new NdefMessage { new NdefTextRecord { LanguageCode = "it", Text = testo } });
        }

        // The clocking of D2 uploaded during this test (the seed's are of other days and have known ids).
        static Task<JsonObject> Caricata(Ambiente a, Func<JsonObject, bool> filtro)
        {
            // A fresh list copy is filtered on each check. The wait ends on the first D2 clocking
            // whose id does not start with T-SEED and that passes filtro.
            return Ambiente.Attendi(() => a.Server.Store.Clockings.ToList().FirstOrDefault(t => (string)t["idDipendente"] == "D2" && !((string)t["id"]).StartsWith("T-SEED") && filtro(t)));
        }
    }
}
