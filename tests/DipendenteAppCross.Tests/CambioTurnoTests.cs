/*
 * UI tests for shift-change requests: the list with status colours and refresh, a new request in
 * two steps, a retry after the server was unreachable, and the detail page where the substitute
 * accepts or refuses. The tests follow the same pattern as the absence tests, with an Ambiente per
 * user, simulated events, waits on asynchronous loads and checks on both labels and store records.
 * ApriAddCambio leaves the new-request page with today's two odg loaded. ScegliSostituto builds on
 * it by switching to tomorrow, selecting the single odg and opening the colleague picker.
 * ApriCambioTurno does not start the app itself, so every test calls a.Avvia first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.View;
using DipendenteAppCross.DipendenteApp.Models;
using DipendenteAppCross.DipendenteApp.View;
using DipendenteAppCross.DipendenteApp.ViewModels;
using DipendenteServer;
using Xamarin.Forms;
using Xunit;
using XView = Xamarin.Forms.View;

namespace DipendenteAppCross.Tests
{
    public class CambioTurnoTests
    {
        [Fact]
        public async Task ElencoMostraLeRichiesteConStatoEAggiornaAlPull()
        {
            await using var a = await Ambiente.Crea("lbianchi", "Bianchi2026!");
            var ct4 = a.Server.Store.ShiftChanges.Single(r => J.S(r, "id") == "CT4");   // passi inviati dal più recente
            // Gives each cloned step an insertion time (9 - i) minutes ago, then reverses the
            // array. For three steps the times are now-9m, now-8m and now-7m, stored from 7m to 9m
            // ago. DeepClone is needed because a JsonNode already attached to the old array cannot
            // be added to a new one.
            ct4["steps"] = new JsonArray(ct4["steps"].AsArray().Select((p, i) => { var c = p.DeepClone(); c["dataInserimento"] = J.NowMs() - 60000 * (9 - i); return c; }).Reverse().ToArray());
            // Starting after the edit means the first load already reads the reordered steps.
            a.Avvia();
            var pagina = await ApriCambioTurno(a);
            var lista = pagina.FindByName<ListView>("lstCambio");
            await Ambiente.Attendi(() => lista.TemplatedItems.Count == 3);
            // Rows are ordered by descending number.
            Assert.Equal(new[] { "000020", "000019", "000018" }, Righe(lista).Select(r => r.Numero));
            var riga = Testi(lista.TemplatedItems[0]);
            Assert.Contains("000020", riga);
            Assert.Contains("BIANCHI LAURA", riga);
            Assert.Contains("ROSSI MARIO", riga);
            Assert.Contains("Da Confermare", riga);
            Assert.Contains("Annullata da Portale", Testi(lista.TemplatedItems[2]));
            Assert.Equal(Color.DarkOrange, Colore(lista, 0));   // attende il sostituto (passo 21)
            Assert.Equal(Color.Orange, Colore(lista, 1));       // attende l'operativo (passo 22)
            Assert.Equal(Color.Red, Colore(lista, 2));

            a.Server.Store.Answer("D1", "CT5", "CT5-S2", 2);   // D1 rifiuta da un altro dispositivo
            lista.SendRefreshing();
            // Waits for both the end of the refresh and the new condition 2 on row 0, which the
            // list shows as refused and red.
            await Ambiente.Attendi(() => !lista.IsRefreshing && Righe(lista)[0].CodiceCondizione == 2);
            Assert.Contains("Rifiutata", Testi(lista.TemplatedItems[0]));
            Assert.Equal(Color.Red, Colore(lista, 0));
        }

        [Fact]
        public async Task RichiestaPassoUnoElencaGliOdgDelGiornoEApreLaSceltaDelSostituto()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            a.Avvia();
            var (add, lista, sostituto) = await ApriAddCambio(a);
            // Changing the date reloads the odg for that day.
            add.FindByName<DatePicker>("dtPicker").Date = DateTime.Today.AddDays(1);
            await Ambiente.Attendi(() => Odg(lista).Count == 1 && lista.IsVisible);
            Assert.Equal("O107", Odg(lista)[0].IdOrdineGiorno);   // O108 annullato non compare
            Assert.False(sostituto.IsEnabled);
            var cella = (SwitchCell)lista.TemplatedItems[0];
            cella.On = true;
            Assert.True(sostituto.IsEnabled);
            cella.On = false;
            // Turning the only switch off disables the button again.
            Assert.False(sostituto.IsEnabled);
            cella.On = true;
            sostituto.SendClicked();
            var picker = await a.AttendiPagina<DipendentiPicker>();
            // The picker page repeats the descriptions of the selected odg.
            Assert.Contains(Odg(lista)[0].FullDescrizione, picker.FindByName<Label>("odgSelezionati").Text);
            // Ids are sorted so the check ignores the picker's order.
            var colleghi = picker.FindByName<Picker>("DipendentePicker").ItemsSource.Cast<Dipendente>().Select(d => d.Id).OrderBy(x => x).ToList();
            Assert.Equal(new[] { "D2", "D3", "D6" }, colleghi);
        }

        [Fact]
        public async Task RichiestaPassoDueSalvaLoScambioEComparaNellElenco()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            a.Avvia();
            var picker = await ScegliSostituto(a);
            var colleghi = picker.FindByName<Picker>("DipendentePicker");
            var lista = picker.FindByName<ListView>("multipleSelection");
            var procedi = picker.FindByName<Button>("procedi");
            // Choosing D3 loads D3's odg for tomorrow.
            colleghi.SelectedIndex = colleghi.ItemsSource.Cast<Dipendente>().ToList().FindIndex(d => d.Id == "D3");
            await Ambiente.Attendi(() => lista.IsVisible && Odg(lista).Count == 1);
            Assert.Equal("O303", Odg(lista)[0].IdOrdineGiorno);
            // "procedi" stays disabled until one of the colleague's odg is switched on.
            Assert.False(procedi.IsEnabled);
            ((SwitchCell)lista.TemplatedItems[0]).On = true;
            procedi.SendClicked();
            await a.AttendiAvviso("Richiesta n. 000022 inserita correttamente");
            var salvata = a.Server.Store.ShiftChanges.Single(r => J.S(r, "numero") == "000022");
            Assert.Equal("D1", J.S(salvata["richiedente"], "id"));
            Assert.Equal("D3", J.S(salvata["sostituto"], "id"));
            // The stored details hold the requester's O107 and the colleague's O303.
            Assert.Equal(new[] { "O107", "O303" }, salvata["dettagli"].AsArray().Select(d => J.S(d, "_idOdg")).OrderBy(x => x));
            // After saving, the app returns to the list, and the new request must appear on top.
            var elenco = await a.AttendiPagina<CambioTurno>();
            var righe = elenco.FindByName<ListView>("lstCambio");
            await Ambiente.Attendi(() => Righe(righe).FirstOrDefault()?.Numero == "000022");
            Assert.Equal("NERI ANNA", Righe(righe)[0].Sostituto.Alias);
        }

        // The first send finds no server; the second, to another colleague, carries only the odg chosen now.
        [Fact]
        public async Task RichiestaRiprovataConAltroCollegaDopoServerNonRaggiungibileInviaSoloGliOdgScelti()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            a.Avvia();
            var picker = await ScegliSostituto(a);
            var colleghi = picker.FindByName<Picker>("DipendentePicker");
            var lista = picker.FindByName<ListView>("multipleSelection");
            colleghi.SelectedIndex = colleghi.ItemsSource.Cast<Dipendente>().ToList().FindIndex(d => d.Id == "D3");
            await Ambiente.Attendi(() => Odg(lista).Count == 1 && Odg(lista)[0].IdOrdineGiorno == "O303");
            ((SwitchCell)lista.TemplatedItems[0]).On = true;
            // Stops the server only after the selection, so the send itself fails with the
            // unreachable-server alert.
            await a.Server.StopAsync();
            picker.FindByName<Button>("procedi").SendClicked();
            await a.AttendiAvviso(Properties.Resources.AlertServerNonRagg);
            // A new server is started on the same base URL, and from here the checks read its
            // store.
            await using var server = await ServerStandIn.StartAsync(new[] { "--urls", a.Server.BaseUrl });
            // Switching to D6 reloads the odg list, so the new odg has to be switched on again.
            colleghi.SelectedIndex = colleghi.ItemsSource.Cast<Dipendente>().ToList().FindIndex(d => d.Id == "D6");
            await Ambiente.Attendi(() => Odg(lista).Count == 1 && Odg(lista)[0].IdOrdineGiorno == "O605");
            ((SwitchCell)lista.TemplatedItems[0]).On = true;
            picker.FindByName<Button>("procedi").SendClicked();
            await a.AttendiAvviso("Richiesta n. 000022 inserita correttamente");
            var salvata = server.Store.ShiftChanges.Single(r => J.S(r, "numero") == "000022");
            // O303, chosen for D3 in the failed attempt, is not sent.
            Assert.Equal(new[] { "O107", "O605" }, salvata["dettagli"].AsArray().Select(d => J.S(d, "_idOdg")).OrderBy(x => x));
        }

        [Fact]
        public async Task DettaglioAccettaLaRichiestaELElencoMostraLoScambio()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            a.Avvia();
            var elenco = await ApriCambioTurno(a);
            var lista = elenco.FindByName<ListView>("lstCambio");
            var dettaglio = await ApriRichiesta(a, lista, "000020");
            var testi = Testi(dettaglio);
            Assert.Contains("000020", testi);
            Assert.Contains("BIANCHI LAURA", testi);
            Assert.Contains("ROSSI MARIO", testi);
            Assert.Contains("Mi serve il pomeriggio libero", testi);
            // Read before accepting so the same record can be checked afterwards for its new
            // owner.
            var o109 = a.Server.Store.Odg.Single(o => J.S(o, "idOrdineGiorno") == "O109");
            Assert.Contains(testi, t => t != null && t.Contains("08:00  12:00"));   // O109 di D1
            Assert.Contains(testi, t => t != null && t.Contains("14:00  20:00"));   // O204 di D2
            Assert.Contains(testi, t => t != null && t.Contains("In attesa di accettazione del sostituto"));
            var risposta = dettaglio.FindByName<StackLayout>("stackRisposta");
            Assert.True(risposta.IsVisible);
            ((Button)risposta.Children[0]).SendClicked();
            await a.AttendiAvviso(Properties.Resources.AlertRichiestaCompletata);
            var ct5 = a.Server.Store.ShiftChanges.Single(r => J.S(r, "id") == "CT5");
            // Condition 1 is accepted, and the odg now belongs to D2.
            Assert.Equal(1, J.I(ct5, "codiceCondizione"));
            Assert.Equal("D2", J.S(o109, "idDipendente"));
            await a.AttendiPagina<CambioTurno>();
            await Ambiente.Attendi(() => Righe(lista).Single(r => r.Numero == "000020").CodiceCondizione == 1);
            Assert.Equal(Color.Green, Colore(lista, Righe(lista).FindIndex(r => r.Numero == "000020")));
        }

        [Fact]
        public async Task DettaglioRifiutaERispondeSoloAlleRichiesteCheAttendonoIlDipendente()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            a.Avvia();
            var elenco = await ApriCambioTurno(a);
            var lista = elenco.FindByName<ListView>("lstCambio");
            var attesaOperativo = await ApriRichiesta(a, lista, "000019");   // CT4: attende l'operativo, non D1
            Assert.False(attesaOperativo.FindByName<StackLayout>("stackRisposta").IsVisible);
            await attesaOperativo.Navigation.PopAsync();
            await Ambiente.Attendi(() => !((WrapperRichiestaCambioTurnoModel)elenco.BindingContext).IsLoading);   // l'elenco ricaricato al ritorno non arriva dopo il rifiuto
            var dettaglio = await ApriRichiesta(a, lista, "000021");        // CT6: attende D1 come sostituto
            var risposta = dettaglio.FindByName<StackLayout>("stackRisposta");
            Assert.True(risposta.IsVisible);
            ((Button)risposta.Children[1]).SendClicked();
            await a.AttendiAvviso(Properties.Resources.AlertRichiestaRifiutata);
            Assert.Equal(2, J.I(a.Server.Store.ShiftChanges.Single(r => J.S(r, "id") == "CT6"), "codiceCondizione"));
            await a.AttendiPagina<CambioTurno>();
            await Ambiente.Attendi(() => Righe(lista).Single(r => r.Numero == "000021").CodiceCondizione == 2);
            Assert.Contains("Rifiutata", Testi(lista.TemplatedItems[Righe(lista).FindIndex(r => r.Numero == "000021")]));
        }

        [Fact]
        public async Task DataPassataDaIlMessaggioENonCaricaOdg()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            a.Avvia();
            var (add, lista, sostituto) = await ApriAddCambio(a);
            // A past date raises AlertControllaDate1 and yesterday's odg O104 is never loaded, so
            // the substitute button stays disabled.
            add.FindByName<DatePicker>("dtPicker").Date = DateTime.Today.AddDays(-1);
            await a.AttendiAvviso(Properties.Resources.AlertControllaDate1);
            Assert.DoesNotContain(Odg(lista), o => o.IdOrdineGiorno == "O104");
            Assert.False(sostituto.IsEnabled);
        }

        [Fact]
        public async Task CambiareDataOCollegaAzzeraGliOdgScelti()
        {
            await using var a = await Ambiente.Crea("mrossi", "Rossi2026!");
            a.Avvia();
            var (add, lista, sostituto) = await ApriAddCambio(a);
            ((SwitchCell)lista.TemplatedItems[0]).On = true;             // O105 di oggi
            Assert.True(sostituto.IsEnabled);
            add.FindByName<DatePicker>("dtPicker").Date = DateTime.Today.AddDays(1);
            await Ambiente.Attendi(() => Odg(lista).Count == 1 && Odg(lista)[0].IdOrdineGiorno == "O107");
            // The date change cleared the chosen odg, so the button is disabled again.
            Assert.False(sostituto.IsEnabled);

            // ScegliSostituto opens a new AddCambio from the menu and goes on to the colleague
            // picker.
            var picker = await ScegliSostituto(a);
            var colleghi = picker.FindByName<Picker>("DipendentePicker");
            var odgCollega = picker.FindByName<ListView>("multipleSelection");
            var procedi = picker.FindByName<Button>("procedi");
            colleghi.SelectedIndex = colleghi.ItemsSource.Cast<Dipendente>().ToList().FindIndex(d => d.Id == "D3");
            await Ambiente.Attendi(() => Odg(odgCollega).Count == 1 && Odg(odgCollega)[0].IdOrdineGiorno == "O303");
            ((SwitchCell)odgCollega.TemplatedItems[0]).On = true;
            Assert.True(procedi.IsEnabled);
            colleghi.SelectedIndex = colleghi.ItemsSource.Cast<Dipendente>().ToList().FindIndex(d => d.Id == "D6");
            await Ambiente.Attendi(() => Odg(odgCollega).Count == 1 && Odg(odgCollega)[0].IdOrdineGiorno == "O605");
            // Changing colleague drops the odg chosen for D3, so "procedi" is disabled.
            Assert.False(procedi.IsEnabled);
        }

        // ---------- aiuti ----------

        private static async Task<(AddCambio, ListView, Button)> ApriAddCambio(Ambiente a)
        {
            var elenco = await ApriCambioTurno(a);
            elenco.FindByName<Button>("btnCambioTurno").SendClicked();
            var add = await a.AttendiPagina<AddCambio>();
            var lista = add.FindByName<ListView>("multipleSelection");
            await Ambiente.Attendi(() => Odg(lista).Count == 2);   // oggi: O105 e O106
            return (add, lista, add.FindByName<Button>("scegliSostituto"));
        }

        private static async Task<DettaglioCambioTurno> ApriRichiesta(Ambiente a, ListView lista, string numero)
        {
            // Maps -1 to null so the wait continues until the row has loaded.
            var i = await Ambiente.Attendi(() => Righe(lista).FindIndex(r => r.Numero == numero) is int n && n >= 0 ? (int?)n : null);
            lista.NotifyRowTapped(i.Value);
            return await a.AttendiPagina<DettaglioCambioTurno>();
        }

        private static async Task<DipendentiPicker> ScegliSostituto(Ambiente a)
        {
            var (add, lista, sostituto) = await ApriAddCambio(a);
            // Tomorrow has the single odg O107, so index 0 is always that odg.
            add.FindByName<DatePicker>("dtPicker").Date = DateTime.Today.AddDays(1);
            await Ambiente.Attendi(() => Odg(lista).Count == 1 && Odg(lista)[0].IdOrdineGiorno == "O107");
            ((SwitchCell)lista.TemplatedItems[0]).On = true;
            sostituto.SendClicked();
            return await a.AttendiPagina<DipendentiPicker>();
        }

        /// <summary>
        /// Gives an empty list while ItemsSource is null.
        /// </summary>
        private static List<OrdineDelGiorno> Odg(ListView lista) =>
            lista.ItemsSource?.Cast<OrdineDelGiorno>().ToList() ?? new List<OrdineDelGiorno>();

        private static async Task<CambioTurno> ApriCambioTurno(Ambiente a)
        {
            // Same launcher handling as ApriDipendenteApp in the absence tests, but without
            // calling Avvia.
            if (await Ambiente.Attendi(() => (object)(a.Visibile as LauncherPage) ?? (a.App.MainPage as MainPage)) is LauncherPage launcher)
            {
                var scelta = launcher.FindByName<ListView>("lstLauncher");
                var i = await Ambiente.Attendi(() => scelta.ItemsSource.Cast<MenuHome>().ToList().FindIndex(m => m.Menu == "Dipendente App") is int n && n >= 0 ? (int?)n : null);
                scelta.NotifyRowTapped(i.Value);
            }
            var main = await Ambiente.Attendi(() => a.App.MainPage as MainPage);
            var menu = main.Master.FindByName<ListView>("listView");
            // Waits, mapping -1 to null, for the TitleCambioTurno menu item before tapping it.
            var voce = await Ambiente.Attendi(() => menu.ItemsSource.Cast<MasterPageItem>().ToList().FindIndex(v => v.Title == Properties.Resources.TitleCambioTurno) is int n && n >= 0 ? (int?)n : null);
            menu.NotifyRowTapped(voce.Value);
            return await a.AttendiPagina<CambioTurno>();
        }

        /// <summary>
        /// Expects ItemsSource to be set already. Unlike Odg, it has no fallback for null.
        /// </summary>
        private static List<WrapperRichiestaCambioTurno> Righe(ListView lista) =>
            lista.ItemsSource.Cast<WrapperRichiestaCambioTurno>().ToList();

        /// <summary>
        /// The status colour is read from the icon label with text "fas-circle", and First throws
        /// if the cell has none.
        /// </summary>
        private static Color Colore(ListView lista, int riga) =>
            Viste(lista.TemplatedItems[riga]).OfType<Label>().First(l => l.Text == "fas-circle").TextColor;

        /// <summary>
        /// This walk does not skip hidden containers, so only each label's own IsVisible filters
        /// the texts.
        /// </summary>
        private static List<string> Testi(object elemento) =>
            Viste(elemento).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text).ToList();

        private static IEnumerable<XView> Viste(object elemento)
        {
            var v = elemento is ViewCell c ? c.View : elemento is ContentPage p ? p.Content : elemento as XView;
            if (v == null)
            {
                yield break;
            }
            yield return v;
            IEnumerable<XView> figli = v is Layout<XView> l ? l.Children : v is ContentView cv ? new[] { cv.Content } : v is ScrollView s ? new[] { s.Content } : Enumerable.Empty<XView>();
            // Iterates a copy of the children, so a layout whose children change while the lazy
            // walk is paused does not break the enumeration.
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
