// The head of the app for .NET, doing what the Android head project does: Forms.Init("Android"), the platform
// services (Piattaforma.Registra), App created and started (OnStart). It prints each page that becomes visible,
// each alert and action sheet (answering it: alerts with their accept button, action sheets with cancel) and each
// address opened, and runs until stopped (Ctrl+C, "quit", or standard input closed).
// Lines on standard input: "nfc TEXT" brings an NFC tag holding TEXT (a text record) to the phone;
// "push JSON" taps a push notification whose data is the JSON object; "quit" stops.
using System;
using System.Collections.Generic;
using System.Threading;
using NdefLibrary.Ndef;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DipendenteAppCross.Host
{
    public static class Program
    {
        static readonly object console = new object();

        static void Print(string line)
        {
            lock (console) Console.WriteLine(line);
        }

        public static int Main(string[] args)
        {
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };

            Piattaforma.Registra();
            Forms.OpenUriAction = uri => Print("OPENURI " + uri);
            var subscriber = new object();
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
            {
                var answer = a.Accept ?? a.Cancel;
                Print($"ALERT [{a.Title}] {a.Message} -> {answer}");
                a.SetResult(a.Accept != null);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
            {
                Print($"ACTIONSHEET [{a.Title}] {string.Join(" | ", a.Buttons ?? new string[0])} -> {a.Cancel}");
                a.SetResult(a.Cancel);
            });

            App app;
            try
            {
                app = new App();
            }
            catch (Exception e)
            {
                Print("START FAILED " + e);
                return 1;
            }
            app.PageAppearing += (s, page) => Print($"PAGE {page.GetType().FullName} \"{page.Title}\"");
            Print($"DATA {Piattaforma.CartellaDati}");
            app.SendStart();
            var visible = VisiblePage(app);
            if (visible != null) Print($"VISIBLE {visible.GetType().FullName} \"{visible.Title}\"");

            var input = new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line == "quit") break;
                        try { Command(line); }
                        catch (Exception e) { Print("ERROR " + e.Message); }
                    }
                }
                finally { stop.Set(); }
            }) { IsBackground = true };
            input.Start();

            stop.Wait();
            app.SendSleep();
            Print("STOPPED");
            return 0;
        }

        static void Command(string line)
        {
            if (line.StartsWith("nfc ", StringComparison.Ordinal))
            {
                var msg = new NdefMessage { new NdefTextRecord { LanguageCode = "it", Text = line.Substring(4) } };
                Piattaforma.Nfc.ReadTag(msg.ToByteArray());
                Print("NFC tag read");
            }
            else if (line.StartsWith("push ", StringComparison.Ordinal))
            {
                var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(line.Substring(5));
                var delivered = CrossFirebasePushNotification.Device.OpenNotification(data);
                Print(delivered ? "PUSH opened" : "PUSH not delivered (device unregistered)");
            }
            else if (line.Length > 0)
            {
                Print("? commands: nfc TEXT | push JSON | quit");
            }
        }

        /// <summary>The visible page: top modal, else MainPage through NavigationPage.CurrentPage / MasterDetailPage.Detail.</summary>
        static Page VisiblePage(Application app)
        {
            var main = app.MainPage;
            if (main == null) return null;
            var modal = main.Navigation.ModalStack;
            Page p = modal.Count > 0 ? modal[modal.Count - 1] : main;
            for (int i = 0; i < 10; i++)
            {
                if (p is NavigationPage np && np.CurrentPage != null) p = np.CurrentPage;
                else if (p is MasterDetailPage md && md.Detail != null) p = md.Detail;
                else break;
            }
            return p;
        }
    }
}
