// The test world: the server stand-in on a free loopback port, a fresh data folder, the head's platform
// services (Piattaforma.Registra), alerts answered and recorded, and App started as the head starts it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DipendenteAppCross;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Services;
using DipendenteAppCross.Host;
using DipendenteServer;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: DipendenteAppCross.Tests.ThreadPrincipale]

namespace DipendenteAppCross.Tests
{
    public sealed class Ambiente : IAsyncDisposable
    {
        public ServerStandIn Server { get; private set; }
        public string Cartella { get; private set; }
        public App App { get; private set; }
        public ConcurrentQueue<AlertArguments> Avvisi { get; } = new ConcurrentQueue<AlertArguments>();
        public ConcurrentQueue<Uri> Indirizzi { get; } = new ConcurrentQueue<Uri>();
        public bool RispostaAvvisi { get; set; } = true;

        public static async Task<Ambiente> Crea(string utente = null, string password = null, string cartella = null)
        {
            var a = new Ambiente();
            a.Server = await ServerStandIn.StartAsync();
            // A new folder per test unless one is passed, so stored data from earlier tests is
            // never seen.
            a.Cartella = cartella ?? Path.Combine(Path.GetTempPath(), "dipendente-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(a.Cartella);
            // Environment variables are process-wide, which is one reason tests run one at a time;
            // the offline and GPS ones are cleared so an earlier test's setting does not carry
            // over.
            Environment.SetEnvironmentVariable("DIPENDENTE_CONDUIT", a.Server.BaseUrl);
            Environment.SetEnvironmentVariable("DIPENDENTE_DATA", a.Cartella);
            Environment.SetEnvironmentVariable("DIPENDENTE_OFFLINE", null);
            Environment.SetEnvironmentVariable("DIPENDENTE_GPS", null);
            Piattaforma.Registra();
            // Every alert is recorded and answered at once; without SetResult the app's awaited
            // DisplayAlert would never complete.
            MessagingCenter.Subscribe<Page, AlertArguments>(a, Page.AlertSignalName, (p, args) =>
            {
                a.Avvisi.Enqueue(args);
                args.SetResult(a.RispostaAvvisi);
            });
            // URIs the app opens are recorded rather than launched.
            Forms.OpenUriAction = u => a.Indirizzi.Enqueue(u);
            if (utente != null)
            {
                await a.Attiva(utente, password);
            }
            return a;
        }

        // A device already activated: what a successful activation leaves stored, written by the app's own
        // calls (the product-activation check stays in force, so activation itself cannot get this far).
        public async Task Attiva(string utente, string password)
        {
            // Creating an App first sets Application.Current for the calls that follow.
            new App();
            UserPreferences.SaveConfigurazioneApp(new ConfigurazioneApp
            {
                ChiaveAttivazione = Server.ActivationKey,
                Username = utente,
                Password = password,
                Tenant = Server.Tenant,
                EndPoint = Server.EndPoint,
            });
            await new RestService(false).SyncUserLogged();
            // Without the user stored, the world would not match an activated device and later
            // assertions would mislead.
            Assert.NotNull(UserPreferences.LoadUserInformation());
        }

        public App Avvia()
        {
            // Each call builds a new App, so calling it again after SendSleep acts as a relaunch
            // on the same stored data.
            App = new App();
            App.SendStart();
            return App;
        }

        public Page Visibile => Application.Current.GetVisiblePage();

        /// <summary>
        /// A bool is awaited until true, any other value until non-null; a non-nullable value type
        /// returns on the first try. Polls every 20 ms, 15 s by default.
        /// </summary>
        public static async Task<T> Attendi<T>(Func<T> valore, int millisecondi = 15000)
        {
            var fine = DateTime.UtcNow.AddMilliseconds(millisecondi);
            while (true)
            {
                T v = default(T);
                try
                {
                    v = valore();
                }
                catch (Exception) when (DateTime.UtcNow < fine)
                {
                }
                // An exception is swallowed only before the deadline; on the last try it
                // propagates instead of the timeout.
                if (v is bool b ? b : v != null)
                {
                    return v;
                }
                if (DateTime.UtcNow >= fine)
                {
                    throw new TimeoutException("condizione non raggiunta");
                }
                await Task.Delay(20);
            }
        }

        public Task<T> AttendiPagina<T>() where T : Page => Attendi(() => Visibile as T);

        public Task<AlertArguments> AttendiAvviso(string testo) =>
            Attendi(() => Avvisi.FirstOrDefault(x => (x.Message ?? "").Contains(testo) || (x.Title ?? "").Contains(testo)));

        // Waits (2 s at most) until the app has no continuation pending, as a user who waits for the page to settle.
        public static async Task Assesta()
        {
            try
            {
                await Attendi(() => ThreadPrincipale.Inattivo, 2000);
            }
            catch (TimeoutException)
            {
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Alerts still raised by late work stay answered until this finishes; only then is the
            // subscription dropped and the server stopped.
            await Assesta();   // l'app finisce il suo lavoro prima che il mondo cambi
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            await Server.DisposeAsync();
        }
    }

    // The phone's main thread: the app's async void methods run their continuations here, and what they throw
    // (as a page left from an earlier test may, once the world has changed) is printed instead of ending the run.
    public sealed class ThreadPrincipale : BeforeAfterTestAttribute
    {
        static int inCorso;
        /// <summary>
        /// Set only on threads running a posted callback, so Inattivo can discount the caller's own
        /// callback.
        /// </summary>
        [ThreadStatic] static bool inCallback;

        // No continuation pending and no async void of the app running, the caller's own callback aside.
        public static bool Inattivo => Volatile.Read(ref inCorso) == (inCallback ? 1 : 0);

        sealed class Contesto : SynchronizationContext
        {
            /// <summary>
            /// async void methods report their start and end here, so a running one keeps the count
            /// above zero.
            /// </summary>
            public override void OperationStarted() => Interlocked.Increment(ref inCorso);

            public override void OperationCompleted() => Interlocked.Decrement(ref inCorso);

            public override void Post(SendOrPostCallback d, object state)
            {
                // Counted at posting, so a queued continuation that has not started yet still
                // counts as pending.
                OperationStarted();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // Awaits inside the callback resume on this same context and stay counted.
                    SetSynchronizationContext(this);
                    inCallback = true;
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        // Printed rather than rethrown, since an exception escaping a thread-pool
                        // work item would end the test process.
                        Console.Error.WriteLine("eccezione non gestita dell'app: " + e);
                    }
                    finally
                    {
                        inCallback = false;
                        OperationCompleted();
                    }
                });
            }
        }

        static readonly Contesto contesto = new Contesto();

        /// <summary>
        /// Applied to every test by the assembly attribute, so the app's continuations always run
        /// on this context.
        /// </summary>
        public override void Before(MethodInfo methodUnderTest) => SynchronizationContext.SetSynchronizationContext(contesto);
    }
}
