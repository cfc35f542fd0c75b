// The platform side of the Android head (MainActivity/MainApplication and the Droid service classes), for .NET:
// Registra() initialises Forms as "Android" and registers the services the app asks DependencyService for
// (ISQLiteDb, IDeviceInterface, ILocalize, IAppVersion, IInformationApp, INfcForms), and opens OrdiniDelGiorno
// when the user taps a push notification, as the Android head does. The host and the tests both call it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using DipendenteAppCross.Core.Interface;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Poz1.NFCForms.Abstract;
using SQLite;
using Xamarin.Forms;

namespace DipendenteAppCross.Host
{
    public static class Piattaforma
    {
        /// <summary>The app's version name and build number (AndroidManifest versionName / versionCode).</summary>
        public const string VersioneApp = "1.4.2";
        public const string BuildApp = "142";

        /// <summary>
        /// Holds 0 until the first Registra attaches the notification-opened handler, then 1 for
        /// the rest of the process.
        /// </summary>
        static int pushSottoscritto;

        /// <summary>The stand-in NFC reader registered as INfcForms: Nfc.ReadTag(...) brings a tag to the phone.</summary>
        public static NfcDevice Nfc { get; private set; }

        /// <summary>The app's data folder: env DIPENDENTE_DATA, else LocalApplicationData/DipendenteAppCross (created if missing).</summary>
        public static string CartellaDati
        {
            get
            {
                // DIPENDENTE_DATA overrides the default folder. An empty value counts as unset.
                var dir = Environment.GetEnvironmentVariable("DIPENDENTE_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DipendenteAppCross");
                // CreateDirectory does nothing when the folder already exists, so every read
                // guarantees the folder is there before a caller combines a file path with it.
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Forms.Init("Android") and the platform services; each call registers new service objects (a new NFC device too).
        /// The push notification-opened handler is attached once per process.
        /// </summary>
        public static void Registra()
        {
            Forms.Init("Android");
            Nfc = new NfcDevice();
            // One object serves both IAppVersion and IInformationApp, so both interfaces resolve
            // to the same instance.
            var versione = new VersioneApp();
            DependencyService.RegisterSingleton<ISQLiteDb>(new SQLiteDb());
            DependencyService.RegisterSingleton<IDeviceInterface>(new DeviceInterface());
            DependencyService.RegisterSingleton<ILocalize>(new Localize());
            DependencyService.RegisterSingleton<IAppVersion>(versione);
            DependencyService.RegisterSingleton<IInformationApp>(versione);
            DependencyService.RegisterSingleton<INfcForms>(Nfc);

            // Exchange returns the previous value, so only the first caller sees 0 and subscribes.
            // A second subscription would open the page twice for each tap.
            if (Interlocked.Exchange(ref pushSottoscritto, 1) == 0)
                CrossFirebasePushNotification.Current.OnNotificationOpened += (s, e) => ApriNotifica(e.Data);
            // MainApplication initialises the plugin with auto-registration at every launch (also after a logout).
            CrossFirebasePushNotification.Current.RegisterForPushNotifications();
        }

        /// <summary>
        /// What the head does when the user taps a notification: its data carries a NotificaPushToApp
        /// (titoloNotifica, testoNotifica, objectJson, typeClass, either as keys or as JSON under "notifica");
        /// a request (RICHIESTA) or publication (PUBBLICAZIONE) opens OrdiniDelGiorno, as a modal page, with the
        /// RichiestaNotifica that objectJson holds. Returns the page opened, or null when nothing is opened
        /// (no app, device not activated, other kind of notification).
        /// </summary>
        public static OrdiniDelGiorno ApriNotifica(IDictionary<string, object> data)
        {
            var notifica = LeggiNotifica(data);
            // With no main page there is nothing to push the modal onto, so nothing is opened.
            if (notifica == null || Application.Current?.MainPage == null) return null;
            // typeClass arrives as text. A non-numeric value is treated like any other kind and
            // ignored.
            if (!int.TryParse(notifica.typeClass, out var tipo)
                || (tipo != NotificaPushToApp.TIPONOTIFICA.RICHIESTA && tipo != NotificaPushToApp.TIPONOTIFICA.PUBBLICAZIONE))
                return null;
            // This is the same pair App checks before leaving LoginPage. Without both (device
            // activated and user known), nothing is opened.
            if (UserPreferences.LoadConfigurazioneApp() == null || UserPreferences.LoadUserInformation() == null) return null;

            RichiestaNotifica richiesta = null;
            // An empty or malformed objectJson still opens the page, with a null request.
            if (!string.IsNullOrEmpty(notifica.objectJson))
            {
                try { richiesta = JsonConvert.DeserializeObject<RichiestaNotifica>(notifica.objectJson); }
                catch (JsonException) { richiesta = null; }
            }

            // The page is returned before the main thread pushes it, so the caller gets it before
            // it is on the modal stack.
            OrdiniDelGiorno pagina = new OrdiniDelGiorno(true, richiesta);
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.Navigation.PushModalAsync(pagina);
            });
            return pagina;
        }

        /// <summary>
        /// Reads the two shapes a notification can take: flat keys, or a JSON object under
        /// "notifica". Returns null for null data or an unreadable payload.
        /// </summary>
        static NotificaPushToApp LeggiNotifica(IDictionary<string, object> data)
        {
            if (data == null) return null;
            // A missing key or a null value gives null. Non-string values are serialized back to
            // JSON: the number 3 becomes "3", and a nested object becomes its JSON text.
            string Val(string k) => data.TryGetValue(k, out var v) && v != null ? (v as string ?? JsonConvert.SerializeObject(v)) : null;
            // The presence of typeClass alone selects the flat form. Any other key it lacks is
            // left null.
            if (data.ContainsKey("typeClass"))
                return new NotificaPushToApp
                {
                    titoloNotifica = Val("titoloNotifica"),
                    testoNotifica = Val("testoNotifica"),
                    objectJson = Val("objectJson"),
                    typeClass = Val("typeClass"),
                };
            var json = Val("notifica");
            if (json == null) return null;
            // Malformed JSON yields null, so the tap is ignored.
            try { return JsonConvert.DeserializeObject<NotificaPushToApp>(json); }
            catch (JsonException) { return null; }
        }
    }

    /// <summary>ISQLiteDb: the app's SQLite database, a file in the data folder.</summary>
    public class SQLiteDb : ISQLiteDb
    {
        public const string NomeFile = "DipendenteAppCross.db3";
        /// <summary>
        /// Static, so every SQLiteDb that Registra creates shares one connection per file. The key
        /// is the path because CartellaDati follows DIPENDENTE_DATA.
        /// </summary>
        static readonly Dictionary<string, SQLiteAsyncConnection> connessioni = new Dictionary<string, SQLiteAsyncConnection>();

        public SQLiteAsyncConnection GetConnection()
        {
            var path = Path.Combine(Piattaforma.CartellaDati, NomeFile);
            // Without the lock, two threads could each create a connection for the same file.
            lock (connessioni)
            {
                if (!connessioni.TryGetValue(path, out var c))
                    connessioni[path] = c = new SQLiteAsyncConnection(path);
                return c;
            }
        }
    }

    /// <summary>IDeviceInterface: the device id, made once and kept in the data folder (like Android's ANDROID_ID).</summary>
    public class DeviceInterface : IDeviceInterface
    {
        public const string NomeFile = "device_id";
        static readonly object gate = new object();

        public string GetIdentifier()
        {
            var path = Path.Combine(Piattaforma.CartellaDati, NomeFile);
            // Without the lock, two concurrent first calls could each write a different id.
            lock (gate)
            {
                if (File.Exists(path))
                {
                    var id = File.ReadAllText(path).Trim();
                    // An empty or whitespace-only file is replaced with a new id.
                    if (id.Length > 0) return id;
                }
                // Format "N" gives 32 hex digits with no hyphens, and the first 16 are kept.
                var nuovo = Guid.NewGuid().ToString("N").Substring(0, 16);
                File.WriteAllText(path, nuovo);
                return nuovo;
            }
        }
    }

    /// <summary>ILocalize: the phone's language, Italian.</summary>
    public class Localize : ILocalize
    {
        /// <summary>
        /// Always it-IT, whatever the machine's culture.
        /// </summary>
        public CultureInfo GetCurrentCultureInfo() => new CultureInfo("it-IT");

        public void SetLocale(CultureInfo ci)
        {
            // The defaults cover threads that start later. The current thread is set as well so
            // the change holds on it at once.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }

    /// <summary>IAppVersion and IInformationApp: the app's version name and build number.</summary>
    public class VersioneApp : IAppVersion, IInformationApp
    {
        public string GetVersion() => Piattaforma.VersioneApp;
        public string GetBuild() => Piattaforma.BuildApp;
        public string GetVersionApp() => Piattaforma.VersioneApp;
        public string GetVersionCode() => Piattaforma.BuildApp;

        /// <summary>Compares the version the server gave (stored by RestService.CheckVersioneApp) with the app's:
        /// when the server's is newer, tells the user with an alert titled TitleUpdate.</summary>
        public void ControllaAggiornamenti()
        {
            // Null when the server has not given a version, and then nothing is shown.
            var server = UserPreferences.LoadVersioneApp()?.VersioneNumber;
            if (!PiuRecente(server, GetVersion())) return;
            var app = Application.Current;
            if (app == null) return;
            // On the phone the check lands on the UI thread, after App has set the main page it is building
            // (the first page starts the check); here it can come sooner, so it waits for that page (10 s at most).
            var attese = 0;
            // Polls every 50 ms for at most 200 ticks (50 ms × 200 = 10 s). If no main page
            // appears by then, the timer stops without an alert.
            Device.StartTimer(TimeSpan.FromMilliseconds(50), () =>
            {
                var page = app.MainPage;
                if (page == null) return ++attese < 200;
                // The page found on this tick is the one that shows the alert, even if MainPage
                // changes before the main thread runs it.
                Device.BeginInvokeOnMainThread(() => page.DisplayAlert(
                    Properties.Resources.TitleUpdate,
                    $"È disponibile la versione {server} dell'app (installata: {GetVersion()}). Aggiornare l'app dallo store.",
                    "OK"));
                // Returning false stops the timer after a single alert.
                return false;
            });
        }

        /// <summary>True when <paramref name="server"/> is a later version than <paramref name="app"/>.</summary>
        public static bool PiuRecente(string server, string app)
        {
            // With no server version, the server is never newer.
            if (string.IsNullOrWhiteSpace(server)) return false;
            // Both strings must parse. "1.10" against "1.4.2" compares as versions, and minor 10 >
            // 4, so the result is true.
            if (Version.TryParse(Normalizza(server), out var vs) && Version.TryParse(Normalizza(app), out var va))
                return vs > va;
            // Fallback when either string does not parse, such as "1.5-beta". The comparison is
            // character by character, and a null app counts as "".
            return string.CompareOrdinal(server.Trim(), (app ?? "").Trim()) > 0;
        }

        static string Normalizza(string v)
        {
            v = (v ?? "").Trim();
            // Version.TryParse rejects a single component, so "142" becomes "142.0".
            return v.Contains(".") ? v : v + ".0";
        }
    }
}
