using System;
using System.Linq;
using System.Threading.Tasks;
using DipendenteAppCross.Core;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.Core.ViewModels;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteAppCross.Host;
using DipendenteAppCross.Quasato.View;
using NdefLibrary.Ndef;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xunit;

namespace DipendenteAppCross.Tests
{
    /// <summary>
    /// Every test begins with await using on a new Ambiente, because preferences and platform
    /// services are static. Disposal lets the app settle before the alert subscription and the
    /// server go away.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Substring of the alert shown once activation reaches the product check; AttendiAvviso
        /// accepts a match in either the message or the title.
        /// </summary>
        private const string MessaggioProdotto = "Prima di effettuare la login verificare l'attivazione del prodotto";

        // ---------- Attivazione ----------

        [Fact]
        public async Task AttivazioneConLaChiaveFinisceColControlloDelProdottoERimuoveLaConfigurazione()
        {
            await using var a = await Ambiente.Crea();
            a.Avvia();
            // With no stored configuration, start leads to the login page; AttendiPagina polls for
            // up to 15 s until it is the visible page.
            var login = await a.AttendiPagina<LoginPage>();
            // Attiva only fills in the fields and clicks, so the following AttendiAvviso is what
            // waits for the result.
            await Attiva(login, a.Server.ActivationKey, "mrossi", "Rossi2026!");
            await a.AttendiAvviso(MessaggioProdotto);
            // The product check rejects the activation, so the configuration saved earlier in the
            // chain is removed, loading ends and the login page stays shown.
            Assert.Null(UserPreferences.LoadConfigurazioneApp());
            Assert.False(((LoginViewModel)login.BindingContext).IsLoading);
            Assert.Same(login, a.Visibile);
        }

        [Fact]
        public async Task AttivazioneConChiaveSconosciutaOPasswordErrataAvvisaERimuoveLaConfigurazione()
        {
            await using var a = await Ambiente.Crea();
            a.Avvia();
            var login = await a.AttendiPagina<LoginPage>();
            // An unknown key is rejected with the activation-failed alert before any credential is
            // checked.
            await Attiva(login, "ZETA0000", "mrossi", "Rossi2026!");
            await a.AttendiAvviso(Properties.Resources.AlertAttivazioneKO);
            Assert.Null(UserPreferences.LoadConfigurazioneApp());

            // The right key with a wrong password gets the invalid-credentials alert instead.
            await Attiva(login, a.Server.ActivationKey, "mrossi", "sbagliata");
            await a.AttendiAvviso(Properties.Resources.AlertUserPassNonValidi);
            Assert.Null(UserPreferences.LoadConfigurazioneApp());
            // Avvisi keeps every alert of the test, so this shows neither attempt reached the
            // product check.
            Assert.DoesNotContain(a.Avvisi, x => x.Message.Contains(MessaggioProdotto));
            Assert.IsType<LoginPage>(a.Visibile);
        }

        [Fact]
        public async Task BadgeNfcCompilaICampiEAttivaAltrimentiBadgeNonCorretto()
        {
            await using var a = await Ambiente.Crea();
            a.Avvia();
            var login = await a.AttendiPagina<LoginPage>();
            // A badge of three @-separated parts fills the key, user and password entries and
            // starts activation, which again ends at the product check.
            LeggiBadge("ALFA2026@lbianchi@Bianchi2026!");
            await a.AttendiAvviso(MessaggioProdotto);
            Assert.Equal("ALFA2026", login.FindByName<Entry>("code").Text);
            Assert.Equal("lbianchi", login.FindByName<Entry>("user").Text);
            Assert.Equal("Bianchi2026!", login.FindByName<Entry>("password").Text);

            // A badge with only two parts is refused with "Badge non corretto".
            LeggiBadge("ALFA2026@lbianchi");
            await a.AttendiAvviso("Badge non corretto");
        }

        // ---------- Recupero password ----------

        [Fact]
        public async Task RecuperoPasswordMostraLaRispostaDelServer()
        {
            await using var a = await Ambiente.Crea();
            a.Avvia();
            var etichetta = (await a.AttendiPagina<LoginPage>()).FindByName<Label>("BtnRecuperoPasswordLabel");
            Assert.Equal(Properties.Resources.LblRecPassword, etichetta.Text);
            // The label's single TapGestureRecognizer command is run with a null parameter, as a
            // tap would run it.
            etichetta.GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command.Execute(null);
            var recupero = await a.AttendiPagina<RecoveryPage>();
            // The recovery page has only an e-mail field and a key field; Recupera shows which
            // entry receives which.
            await Recupera(recupero, a.Server.ActivationKey, "laura.bianchi@alfaservizi.example");
            await a.AttendiAvviso("Ti abbiamo inviato una mail");
            // The server resolved the e-mail to the lbianchi account and recorded one recovery
            // mail for it.
            Assert.Contains(a.Server.Store.RecoveryMails, m => (string)m["username"] == "lbianchi");
            // The recovery page is bound to a LoginViewModel too, and its loading flag must be
            // cleared after the reply.
            Assert.False(((LoginViewModel)recupero.BindingContext).IsLoading);
        }

        [Fact]
        public async Task RecuperoPasswordConEmailOChiaveSconosciuteMostraIlMessaggio()
        {
            await using var a = await Ambiente.Crea();
            a.Avvia();
            var login = await a.AttendiPagina<LoginPage>();
            login.FindByName<Label>("BtnRecuperoPasswordLabel").GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command.Execute(null);
            var recupero = await a.AttendiPagina<RecoveryPage>();
            // An unknown e-mail gets the server's own message; an unknown key (next) gets the
            // activation-failed alert.
            await Recupera(recupero, a.Server.ActivationKey, "nessuno@alfaservizi.example");
            await a.AttendiAvviso("Nessun utente trovato con l'indirizzo e-mail indicato");
            await Recupera(recupero, "ZETA0000", "laura.bianchi@alfaservizi.example");
            await a.AttendiAvviso(Properties.Resources.AlertAttivazioneKO);
            // Neither failed request records a recovery mail.
            Assert.Empty(a.Server.Store.RecoveryMails);
        }

        // ---------- Dopo l'attivazione (FindUserByCredentials) ----------

        // The licence check always answers false, so FindUserByCredentials is called directly (as the issue
        // allows), on the configuration activation stores once the conduit has answered. It resets the
        // LoginViewModel that only the activation chain hands to a RestService; here the LoginPage's own view
        // model is handed over by RecoveryPassword's public path (with no request it stops after the conduit).
        [Theory]
        [InlineData("mrossi", "Rossi2026!", "U1", "D1", "0001", typeof(LauncherPage))]
        [InlineData("lbianchi", "Bianchi2026!", "U2", "D2", "0002", typeof(MainPage))]
        [InlineData("aneri", "Neri2026!", "U3", "D3", "0003", typeof(MainPageQuasato))]
        public async Task DopoLAttivazioneSalvaUtenteEImpostazioniRegistraIlPushEApreIlModulo(string utente, string password, string idUtente, string idDipendente, string badge, Type pagina)
        {
            await using var a = await Ambiente.Crea();
            a.Avvia();
            var login = await a.AttendiPagina<LoginPage>();
            // Stores the same configuration activation would store once the key and credentials
            // are accepted.
            UserPreferences.SaveConfigurazioneApp(new ConfigurazioneApp { ChiaveAttivazione = a.Server.ActivationKey, Username = utente, Password = password, Tenant = a.Server.Tenant, EndPoint = a.Server.EndPoint });
            var servizio = new RestService(false);
            await servizio.RecoveryPassword(a.Server.ActivationKey, null, ((LoginViewModel)login.BindingContext));
            await servizio.FindUserByCredentials();

            await a.AttendiAvviso(Properties.Resources.AlertAttivazioneOK);
            // The target page may be wrapped in a NavigationPage, so its CurrentPage is checked;
            // otherwise MainPage itself. In the three rows, mrossi reaches the launcher, lbianchi
            // the Dipendente main page and aneri the Quasato page.
            await Ambiente.Attendi(() => pagina.IsInstanceOfType(a.App.MainPage is NavigationPage n ? n.CurrentPage : a.App.MainPage));
            Assert.Equal(idUtente, UserPreferences.LoadConfigurazioneApp().UtenteDispositivo);
            Assert.Equal(idDipendente, UserPreferences.LoadUserSelected());
            Assert.Equal(badge, UserPreferences.LoadNumBadgeSelected());
            Assert.Equal(utente, UserPreferences.LoadUserInformation().Username);
            Assert.NotEmpty(UserPreferences.LoadSettings().LstFunzioni);
            // The push registration must carry this device's identifier and the user's id.
            var device = DependencyService.Get<Core.Interface.IDeviceInterface>().GetIdentifier();
            Assert.Contains(a.Server.Store.PushRegistrations, p => (string)p["idUtente"] == idUtente && (string)p["serialDevice"] == device);
            // The LOGIN log counts whether it reached the server or is still held in the local
            // database.
            await Ambiente.Attendi(() => a.Server.Store.Logs.Any(l => (string)l["tipoOperazione"] == "LOGIN" && (string)l["utenteDispositivo"] == idDipendente)
                || DbHelper.SelectLogApps().Any(l => l.TipoOperazione == "LOGIN"));
        }

        // ---------- Avvio ----------

        [Fact]
        public async Task AvvioConSoloQuasatoApreQuasatoSenzaLauncherERiverificaLeCredenziali()
        {
            // Passing credentials to Crea leaves the device already activated before App starts.
            await using var a = await Ambiente.Crea("aneri", "Neri2026!");
            // A stale badge that the credential check at start must replace.
            UserPreferences.SaveNumBadgeSelected("9999");
            a.Avvia();
            // Asserted straight after Avvia: a user with only Quasato gets MainPageQuasato as root
            // at once, with no launcher and no NavigationPage.
            var main = Assert.IsType<MainPageQuasato>(a.App.MainPage);
            // With a single module there is nothing to switch to, so the launcher link is hidden.
            Assert.False(main.Master.FindByName<Label>("lblLaunchScreen").IsVisible);
            // The background credential check stores aneri's badge again.
            await Ambiente.Attendi(() => UserPreferences.LoadNumBadgeSelected() == "0003");
        }

        [Fact]
        public async Task AvvioConUtenteSenzaSoggettiAssociatiAggiornaLUtenteSalvato()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            // Empties the user's subjects on the server only; the stored user still has them until
            // the check at start rewrites it.
            a.Server.Store.User("lbianchi")["lstSoggetti"] = new System.Text.Json.Nodes.JsonArray();
            a.Avvia();
            await Ambiente.Attendi(() => UserPreferences.LoadUserInformation().LstSoggetti.Count == 0);
        }

        [Fact]
        public async Task AvvioConCredenzialiNonPiuValideTornaAlLoginColMessaggio()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            // A locked account fails the check at start, which shows the invalid-user message,
            // returns to login and clears the configuration.
            a.Server.Store.User("lbianchi")["accountNonLocked"] = false;
            a.Avvia();
            await a.AttendiAvviso(Properties.Resources.LblUserNotValid);
            await a.AttendiPagina<LoginPage>();
            Assert.Null(UserPreferences.LoadConfigurazioneApp());
        }

        // ---------- Launcher ----------

        [Fact]
        public async Task LauncherApreIlModuloScelto_IlMenuViTornaELaSceltaVieneRicordata()
        {
            // mrossi has several modules, so start shows the launcher.
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            a.Avvia();
            await ScegliDalLauncher(a, "QUASATO App");
            var quasato = await Ambiente.Attendi(() => a.App.MainPage as MainPageQuasato);
            // The chosen module is remembered as the last product used.
            Assert.Equal(CacheConstants.PAIAPP, UserPreferences.LoadUltimoProdottoUsato());
            var lancia = quasato.Master.FindByName<Label>("lblLaunchScreen");
            // After a launcher choice the menu shows the link back to the launcher; tapping it
            // reopens the launcher.
            Assert.True(lancia.IsVisible);
            lancia.GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command.Execute(null);

            await ScegliDalLauncher(a, "Dipendente App");
            await Ambiente.Attendi(() => a.App.MainPage as MainPage);
            await Ambiente.Attendi(() => ThreadPrincipale.Inattivo);   // un salvataggio delle proprietà ancora in corso non scrive dopo la chiusura
            // SendSleep and a new App simulate a restart, which opens the remembered module
            // directly while still showing the launcher link.
            a.App.SendSleep();
            a.Avvia();
            var main = Assert.IsType<MainPage>(a.App.MainPage);
            Assert.True(main.Master.FindByName<Label>("lblLaunchScreen").IsVisible);
        }

        // ---------- Impostazioni ----------

        [Fact]
        public async Task ImpostazioniMostraVersioneECambiaSoggettoConBadgeEImpostazioni()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            // Presetting the last product opens MainPage directly instead of the launcher.
            UserPreferences.SaveUltimoProdottoUsato(CacheConstants.DIPAPP);
            a.Avvia();
            var main = await Ambiente.Attendi(() => a.App.MainPage as MainPage);
            await Ambiente.Attendi(() => ThreadPrincipale.Inattivo);   // la verifica delle credenziali all'avvio ricarica le impostazioni di D1
            UserPreferences.SaveSettings(null);   // la pagina scarica di nuovo quelle del soggetto attivo: si attendono prima del cambio
            var lista = main.Master.FindByName<ListView>("listView");
            // The menu is filled asynchronously; the index is wrapped in int? because Attendi
            // waits for a non-null value, and a plain int would be accepted at once, even -1.
            var i = await Ambiente.Attendi(() => lista.ItemsSource.Cast<MasterPageItem>().ToList().FindIndex(v => v.Title == Properties.Resources.TitleImpostazioni) is int n && n >= 0 ? (int?)n : null);
            lista.NotifyRowTapped(i.Value);
            var pagina = await a.AttendiPagina<Impostazioni>();
            // Waits until the page has downloaded the active subject's settings again.
            await Ambiente.Attendi(() => UserPreferences.LoadSettings());
            Assert.Equal(Piattaforma.VersioneApp, pagina.FindByName<Label>("LblVersionApp").Text);
            Assert.Equal(Piattaforma.BuildApp, pagina.FindByName<Label>("LblVersionCode").Text);
            var picker = pagina.FindByName<Picker>("SoggettoAssociatoPicker");
            Assert.Equal("D1", ((SoggettoAssociato)picker.SelectedItem).IdDipendente);

            // Setting SelectedIndex stores the chosen subject's id and badge at once and updates
            // the company label in the menu.
            picker.SelectedIndex = picker.ItemsSource.Cast<SoggettoAssociato>().ToList().FindIndex(s => s.IdDipendente == "D4");
            Assert.Equal("D4", UserPreferences.LoadUserSelected());
            Assert.Equal("0104", UserPreferences.LoadNumBadgeSelected());
            Assert.Equal("Alfa Facility srl", main.Master.FindByName<Label>("textAzienda").Text);
            // D4's settings arrive asynchronously; OPE6 is disabled among its functions.
            await Ambiente.Attendi(() => !UserPreferences.LoadSettings().LstFunzioni.Single(f => f.TipoAbilitazione.Codice == CacheConstants.OPE6).FlAbilitato);
        }

        // ---------- Logout ----------

        [Theory]
        [InlineData("lbianchi", "Bianchi2026!")]
        [InlineData("aneri", "Neri2026!")]
        public async Task LogoutDaiDueMenuTornaAlLoginSvuotaIDatiEAnnullaIlPush(string utente, string password)
        {
            await using var a = await Ambiente.Crea(utente, password);
            // The activation in Crea registered the device for push.
            Assert.True(CrossFirebasePushNotification.Device.IsRegistered);
            a.Avvia();
            var main = await Ambiente.Attendi(() => a.App.MainPage as MasterDetailPage);
            await Ambiente.Attendi(() => ThreadPrincipale.Inattivo);   // la verifica delle credenziali all'avvio salverebbe di nuovo la configurazione
            main.Master.FindByName<Label>("lblLogout").GestureRecognizers.OfType<TapGestureRecognizer>().Single().Command.Execute(null);
            await a.AttendiPagina<LoginPage>();
            // Logout clears every stored property, then push is unregistered and its token
            // dropped.
            await Ambiente.Attendi(() => a.App.Properties.Count == 0);
            Assert.False(CrossFirebasePushNotification.Device.IsRegistered);
            Assert.Null(CrossFirebasePushNotification.Current.Token);
            // After a restart the cleared device opens on the login page inside a NavigationPage.
            a.App.SendSleep();
            a.Avvia();
            Assert.IsType<LoginPage>(((NavigationPage)a.App.MainPage).CurrentPage);
        }

        /// <summary>
        /// Waits until no earlier attempt is loading, fills key, user and password, then clicks
        /// activate; returns without waiting for the outcome.
        /// </summary>
        private static async Task Attiva(LoginPage login, string chiave, string utente, string password)
        {
            var vm = ((LoginViewModel)login.BindingContext);
            await Ambiente.Attendi(() => !vm.IsLoading);
            login.FindByName<Entry>("code").Text = chiave;
            login.FindByName<Entry>("user").Text = utente;
            login.FindByName<Entry>("password").Text = password;
            login.FindByName<Button>("btnAttivaApp").SendClicked();
        }

        /// <summary>
        /// The key goes into the entry named "user" and the e-mail into "code"; the send button is
        /// the only Button in the Grid two levels above the "user" entry.
        /// </summary>
        private static async Task Recupera(RecoveryPage pagina, string chiave, string email)
        {
            var vm = (LoginViewModel)pagina.BindingContext;
            await Ambiente.Attendi(() => !vm.IsLoading);
            pagina.FindByName<Entry>("user").Text = chiave;
            pagina.FindByName<Entry>("code").Text = email;
            ((Grid)pagina.FindByName<Entry>("user").Parent.Parent).Children.OfType<Button>().Single().SendClicked();
        }

        /// <summary>
        /// Waits for the launcher list to be bound (ItemsSource may still be null) and to contain
        /// the product, then taps that row.
        /// </summary>
        private static async Task ScegliDalLauncher(Ambiente a, string prodotto)
        {
            var lista = (await a.AttendiPagina<LauncherPage>()).FindByName<ListView>("lstLauncher");
            var i = await Ambiente.Attendi(() => lista.ItemsSource?.Cast<MenuHome>().ToList().FindIndex(m => m.Menu == prodotto) is int n && n >= 0 ? (int?)n : null);
            lista.NotifyRowTapped(i.Value);
        }

        /// <summary>
        /// Passes a one-record Italian NDEF text message to the platform NFC service as if a tag
        /// had been read.
        /// </summary>
        private static void LeggiBadge(string testo) =>
            Piattaforma.Nfc.ReadTag(new NdefMessage { new NdefTextRecord { LanguageCode = "it", Text = testo } });
    }
}
