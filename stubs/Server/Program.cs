// Stands in for the two servers the app talks to and that cannot be reached here:
//  - the conduit directory (activation key -> company endpoint and tenant; MOBILE_APPS version files), and
//  - the company's backend REST API (EasyPlanWeb, under the endpoint the conduit hands out: http://host:port/epw/api/).
// One ASP.NET Core minimal API; data in memory (Store.cs), loaded at start from seed.json beside the program.
// Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:8445
// In-process (tests): var server = await ServerStandIn.StartAsync();  // free loopback port; server.BaseUrl, server.Store
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using static DipendenteServer.J;

namespace DipendenteServer;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var server = await ServerStandIn.StartAsync(args);
        Console.WriteLine($"Conduit on {server.BaseUrl}, backend {server.EndPoint}, activation key {server.ActivationKey}");
        await server.WaitForShutdownAsync();
    }
}

public sealed class ServerStandIn : IAsyncDisposable
{
    WebApplication app;
    /// <summary>http://127.0.0.1:port: the value for DIPENDENTE_CONDUIT.</summary>
    public string BaseUrl { get; private set; }
    /// <summary>The endpoint the conduit hands out (what FindUserByCredentials leaves in ConfigurazioneApp.EndPoint).</summary>
    public string EndPoint => BaseUrl + "/epw/api/";
    /// <summary>The in-memory data (requests are served one at a time under Store.Gate).</summary>
    public Store Store { get; private set; }
    public string ActivationKey => S(Store.Company, "chiaveAttivazione");
    public string Tenant => S(Store.Company, "tenant");

    public static async Task<ServerStandIn> StartAsync(string[] args = null, string seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args ?? [], ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var s = new ServerStandIn { Store = Store.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")) };
        s.app = builder.Build();
        Api.Map(s.app, s.Store);
        await s.app.StartAsync();
        var address = s.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        s.BaseUrl = address.Replace("localhost", "127.0.0.1").Replace("[::]", "127.0.0.1").TrimEnd('/');
        return s;
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();
    public Task StopAsync() => app.StopAsync();
    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }
}

static class Api
{
    static string Q(HttpContext c, string k) => string.IsNullOrEmpty(c.Request.Query[k]) ? null : c.Request.Query[k].ToString();
    static long? QL(HttpContext c, string k) => long.TryParse(Q(c, k), out var v) ? v : null;
    static bool QB(HttpContext c, string k) => bool.TryParse(Q(c, k), out var v) && v;   // the app sends True/False
    // Expression-bodied async handlers would bind as RequestDelegate and lose their result: pass them through A.
    static Func<HttpContext, Task<IResult>> A(Func<HttpContext, Task<IResult>> f) => f;
    static readonly System.Text.Json.JsonSerializerOptions Relaxed = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static IResult Json(JsonNode n) => Results.Text(n?.ToJsonString(Relaxed) ?? "null", "application/json; charset=utf-8");
    static IResult List(IEnumerable<JsonObject> l) => Json(new JsonArray(l.Select(o => (JsonNode)Pub(o)).ToArray()));
    static async Task<JsonNode> Body(HttpContext c)
    {
        var text = await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }
    static bool InDays(JsonObject o, string field, long? min, long? max)
    {
        var d = L(o, field);
        return d != null && (min == null || DayOf(d.Value) >= DayOf(min.Value)) && (max == null || DayOf(d.Value) <= DayOf(max.Value));
    }
    static IEnumerable<T> Page<T>(IEnumerable<T> l, long? page, long? size) =>
        size is > 0 ? l.Skip((int)((page ?? 0) * size.Value)).Take((int)size.Value) : l;

    public static void Map(WebApplication app, Store db)
    {
        // One request at a time; backend calls (except users/recovery) need Basic credentials and the tenant header.
        app.Use(async (c, next) =>
        {
            await db.Gate.WaitAsync();
            try
            {
                var path = c.Request.Path.Value ?? "";
                if (path.StartsWith("/epw/api/") && path != "/epw/api/users/recovery")
                {
                    string error = null;
                    var auth = c.Request.Headers.Authorization.ToString();
                    string[] cred = null;
                    try { cred = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':', 2) : null; } catch (FormatException) { }
                    var user = cred is { Length: 2 } ? db.User(cred[0]) : null;
                    if (user == null || S(user, "_password") != cred[1]) error = "Bad credentials";
                    else if (!B(user, "accountNonLocked")) error = "User account is locked";
                    else if (c.Request.Headers["tenant"].ToString() != S(db.Company, "tenant")) error = "Tenant non valido";
                    if (error != null)
                    {
                        c.Response.StatusCode = 401;
                        c.Response.ContentType = "application/json";
                        await c.Response.WriteAsync(new JsonObject { ["message"] = error }.ToJsonString());
                        return;
                    }
                    c.Items["user"] = user;
                }
                await next();
            }
            finally { db.Gate.Release(); }
        });

        // ================= Conduit =================
        // Activation key -> endpoint + tenant; unknown key -> 200 with an empty body (the app's AlertAttivazioneKO).
        app.MapGet("/Conduit/endpoints", (HttpContext c) =>
            Q(c, "chiaveAttivazione") == S(db.Company, "chiaveAttivazione")
                ? Json(new JsonObject { ["endpoint"] = $"{c.Request.Scheme}://{c.Request.Host}/epw/api/", ["tenant"] = S(db.Company, "tenant") })
                : Results.Text(""));
        // Version files.
        app.MapGet("/MOBILE_APPS/versioniEpw2.txt", () => Results.Text(S(db.Company, "versioneEpw")));
        app.MapGet("/MOBILE_APPS/{v}/DIPENDENTE_APP/versione.txt", (string v) =>
            v == S(db.Company, "versioneEpw") ? Results.Text(S(db.Company, "versioneApp")) : Results.NotFound());

        // ================= Backend: login, configuration, housekeeping =================
        var api = app.MapGroup("/epw/api");
        api.MapGet("/public/application-info", () => Json(new JsonObject { ["singleTenant"] = false, ["versionNumber"] = S(db.Company, "versioneBackend"), ["versioneName"] = "EPW " + S(db.Company, "versioneEpw") }));
        // E05: product-activation (licence) check for codiceApp. It stays in force: this stand-in ALWAYS answers false,
        // whatever is asked; no seed, setting or hook changes it. Jobs after activation start from an activated device.
        api.MapGet("/apps/search", () => Json(false));
        // The authenticated user with the employees (soggetti) it may act as.
        api.MapPost("/dipendenti/findUserByCredentialsPost", async (HttpContext c) =>
        {
            var b = await Body(c);
            var user = (JsonObject)c.Items["user"];
            if (S(b, "user") != S(user, "username") || S(b, "password") != S(user, "_password"))
                return Results.Json(new { message = "Bad credentials" }, statusCode: 401);
            var u = Pub(user);
            return Json(u);
        });
        // Feature flags of an employee.
        api.MapGet("/profilazione/configurationSettings", (HttpContext c) =>
        {
            var e = db.Emp(Q(c, "idDipendente"));
            if (e == null) return Results.NotFound();
            var funz = new JsonArray();
            foreach (var (code, def) in (JsonObject)db.Company["funzioni"])
                funz.Add(new JsonObject
                {
                    ["id"] = $"{S(e, "id")}-{code}", ["tipoAbilitazione"] = new JsonObject { ["id"] = code, ["codice"] = code, ["descrizione"] = S(def, "descrizione") },
                    ["tipoApp"] = S(def, "tipoApp") ?? "DIPENDENTE_APP", ["flAbilitato"] = db.Flag(S(e, "id"), code), ["dataInserimento"] = null, ["dataModifica"] = null,
                    ["idUtenteInserimento"] = null, ["idUtenteModifica"] = null, ["idNodoAssociato"] = S(e, "idSegmento"),
                });
            return Json(new JsonObject { ["id"] = "CFG-" + S(e, "id"), ["descrizione"] = "Configurazione " + S(e, "alias"), ["lstFunzioni"] = funz });
        });
        // Push registration (a GET that stores); answers the ids of the registrations it replaces.
        api.MapGet("/notifiche/saveRegisterNotifichePush", (HttpContext c) =>
        {
            string u = Q(c, "idUtente"), tok = Q(c, "tokenDevice"), ser = Q(c, "serialDevice");
            var old = db.PushRegistrations.Where(p => S(p, "idUtente") == u && S(p, "serialDevice") == ser).ToList();
            old.ForEach(p => db.PushRegistrations.Remove(p));
            db.PushRegistrations.Add(new JsonObject { ["id"] = db.NextId("PUSH"), ["idUtente"] = u, ["tokenDevice"] = tok, ["serialDevice"] = ser, ["data"] = NowMs() });
            return Json(new JsonObject { ["tipoResult"] = "ok", ["message"] = "Registrazione effettuata", ["lstIdRegistrationToDelete"] = new JsonArray(old.Select(p => (JsonNode)S(p, "id")).ToArray()) });
        });
        // Password recovery (no credentials, tenant in the body): plain-text answer, 400 + message if unknown.
        api.MapPut("/users/recovery", async (HttpContext c) =>
        {
            var b = await Body(c);
            var u = S(b, "tenant") == S(db.Company, "tenant") ? db.Users.FirstOrDefault(x => string.Equals(S(x, "email"), S(b, "email"), StringComparison.OrdinalIgnoreCase)) : null;
            if (u == null) return Results.Json(new { message = "Nessun utente trovato con l'indirizzo e-mail indicato" }, statusCode: 400);
            db.RecoveryMails.Add(new JsonObject { ["email"] = S(u, "email"), ["username"] = S(u, "username"), ["link"] = $"http://{S(b, "clientRequestAddress")}/epw/recovery?token={Guid.NewGuid():N}", ["data"] = NowMs() });
            return Results.Text($"Ti abbiamo inviato una mail all'indirizzo {S(u, "email")} con le istruzioni per il recupero della password", "text/plain; charset=utf-8");
        });
        api.MapGet("/public/app-configuration", () => Json(new JsonObject { ["id"] = "4", ["flEasyplanApp"] = true, ["versioneNumber"] = S(db.Company, "versioneApp") }));
        // Logs; answer the ids stored (idempotent).
        async Task<IResult> SaveLogs(HttpContext c, List<JsonObject> into)
        {
            var ids = new JsonArray();
            foreach (var l in (await Body(c) as JsonArray ?? []).OfType<JsonObject>().Where(l => S(l, "id") != null))
            {
                if (!into.Any(x => S(x, "id") == S(l, "id"))) into.Add(Clean(l));
                ids.Add(S(l, "id"));
            }
            return Json(ids);
        }
        api.MapPost("/public/logs-exceptions", A(async (HttpContext c) => await SaveLogs(c, db.ExceptionLogs)));
        api.MapPost("/public/logs", A(async (HttpContext c) => await SaveLogs(c, db.Logs)));

        // ================= Employees =================
        api.MapGet("/dipendenti/findInfoDipendenteByIdDipendente", (HttpContext c) => db.Emp(Q(c, "idDipendente")) is { } e ? Json(Pub(e)) : Results.NotFound());
        // Employees of a node (segment, local unit or company) in service on that day.
        api.MapGet("/dipendenti/findInfoDipendenti", (HttpContext c) =>
        {
            string n = Q(c, "idNodo");
            long day = DayOf(QL(c, "data") ?? DayMs(0));
            return List(db.Employees.Where(e => (S(e, "idSegmento") == n || S(e, "idUnitaLocale") == n || S(e, "idAziendale") == n)
                && (L(e, "dataAssunzione") is not { } a || DayOf(a) <= day) && (L(e, "dataLicenziamento") is not { } f || DayOf(f) >= day)));
        });
        // Rota from a week ago to three weeks ahead: theoretical shift from the cycle, actual from work orders/absences.
        api.MapGet("/turni/findOperativitaDipendenteByIdDipendente", (HttpContext c) =>
        {
            var e = db.Emp(Q(c, "idDipendente"));
            if (e?["_turnazione"] is not JsonObject t) return Json(new JsonArray());
            var ciclo = t["ciclo"].AsArray().Select(x => S(x)).ToArray();
            var res = new JsonArray();
            for (int g = -7; g <= 21; g++)
            {
                long day = DayMs(g);
                int pos = (int)(((DayOf(day) - DayOf(L(t, "inizio").Value)) % ciclo.Length + ciclo.Length) % ciclo.Length);
                var odg = db.Odg.Where(o => S(o, "idDipendente") == S(e, "id") && L(o, "dtOrdineGiorno") == day && !B(o, "flAnnullato")).Select(o => S(o, "codiceTurnoVis"));
                var ass = db.Absences.FirstOrDefault(a => S(a["richiedente"], "id") == S(e, "id") && I(a, "codiceCondizione") == 1 && InDays(a, "dataInizio", null, day) && InDays(a, "dataFine", day, null));
                res.Add(new JsonObject
                {
                    ["id"] = $"{S(e, "id")}-{DayOf(day)}", ["data"] = day, ["descrizioneTurnazione"] = S(t, "descrizione"), ["giorno"] = pos + 1,
                    ["turnoTeorico"] = ciclo[pos], ["turnoEffettivo"] = ass != null ? S(ass["tipoAssenza"], "descrizione") : odg.Any() ? string.Join("/", odg) : null,
                });
            }
            return Json(res);
        });

        // ================= Work orders (OdG) =================
        api.MapGet("/odgs/findOdg", (HttpContext c) =>
        {
            string dip = Q(c, "idDipendente"), srv = Q(c, "numeroServizio");
            var field = QB(c, "flCaricaOdgByDtPaghe") ? "dtPaghe" : "dtOrdineGiorno";
            var l = db.Odg.Where(o => S(o, "idDipendente") == dip && InDays(o, field, QL(c, "dataMin"), QL(c, "dataMax"))
                && (srv == null || S(o, "riga") == srv) && !(QB(c, "flEscludiAnnullati") && B(o, "flAnnullato")));
            return List(Page(Store.SortOdg(l, Q(c, "sortingField")), QL(c, "pageNumber"), QL(c, "numElementForPage")));
        });
        // Work orders of a period (today), optionally of a service, of an employee (flFiltroDipendente), of a badge's owner.
        api.MapGet("/odgs/findOdgQuasato", (HttpContext c) =>
        {
            string dip = Q(c, "idDipendente"), srv = Q(c, "numeroServizio"), badge = Q(c, "numBadge");
            var owner = badge == null ? null : db.Employees.FirstOrDefault(e => S(e, "_numBadge") == badge);
            var l = db.Odg.Where(o => InDays(o, "dtOrdineGiorno", QL(c, "dataMin"), QL(c, "dataMax")) && (srv == null || S(o, "riga") == srv)
                && (!QB(c, "flFiltroDipendente") || S(o, "idDipendente") == dip) && (badge == null || (owner != null && S(o, "idDipendente") == S(owner, "id"))));
            return List(Store.SortOdg(l, "getDtOrdineGiorno"));
        });
        api.MapGet("/odgs/findOdgByIdDipendente", (HttpContext c) =>
        {
            string dip = Q(c, "idDipendente"), srv = Q(c, "numeroServizio");
            var l = db.Odg.Where(o => S(o, "idDipendente") == dip && InDays(o, "dtOrdineGiorno", QL(c, "dataMin"), QL(c, "dataMax")) && (srv == null || S(o, "riga") == srv));
            return List(Page(Store.SortOdg(l, "getDtOrdineGiorno"), QL(c, "pageNumber"), QL(c, "numElementForPage")));
        });
        api.MapGet("/odgs/findOdgById", (HttpContext c) => db.OdgById(Q(c, "idOdg")) is { } o ? Json(Pub(o)) : Results.NotFound());
        // Search by description (no employee parameter: the authenticated user's employees).
        api.MapGet("/odgs/findOdgRicerca", (HttpContext c) =>
        {
            var mine = ((JsonObject)c.Items["user"])["lstSoggetti"]?.AsArray().Select(x => S(x, "idDipendente")).ToHashSet() ?? [];
            string d = Q(c, "descrizione");
            var field = QB(c, "flCaricaOdgByDtPaghe") ? "dtPaghe" : "dtOrdineGiorno";
            var l = db.Odg.Where(o => mine.Contains(S(o, "idDipendente")) && InDays(o, field, QL(c, "dataMin"), QL(c, "dataMax"))
                && (d == null || $"{S(o, "descrizione")} {S(o, "riga")} {S(o, "nota")}".Contains(d, StringComparison.OrdinalIgnoreCase))
                && !(QB(c, "flEscludiAnnullati") && B(o, "flAnnullato")));
            return List(Store.SortOdg(l, Q(c, "sortingField")));
        });
        // Work orders of a service, last 7 days up to today, nobody clocked in, not cancelled or postponed.
        api.MapGet("/odgs/non-gestiti-quasato", (HttpContext c) => List(Store.SortOdg(db.Odg.Where(o => S(o, "riga") == Q(c, "codiceServizio")
            && InDays(o, "dtOrdineGiorno", DayMs(-7), DayMs(0)) && !B(o, "flAnnullato") && !B(o, "_rimandato") && I(o, "countTimbraturaEntrata") == 0), "getDtOrdineGiorno")));
        // Postpone (the OdG is the body; the ?odg={0} in the URL is literal).
        api.MapPost("/odgs/rimanda-odg-quasato", async (HttpContext c) =>
        {
            var b = await Body(c);
            var o = db.OdgById(S(b, "idOrdineGiorno") ?? S(b, "id"));
            if (o == null) return Json(Ko("Ordine del giorno non trovato"));
            if (B(o, "_rimandato")) return Json(Ko("L'ordine del giorno è già stato rimandato"));
            if (I(o, "countTimbraturaEntrata") > 0) return Json(Ko("L'ordine del giorno è già stato avviato"));
            o["_rimandato"] = true;
            return Json(Ok("Ordine del giorno rimandato alla pianificazione", S(o, "idOrdineGiorno")));
        });
        // Read receipt.
        api.MapPut("/odgs/saveLetturaPubblicazioneById", async (HttpContext c) =>
        {
            var b = await Body(c);
            if (db.OdgById(S(b, "idOrdineGiorno") ?? S(b, "id")) is not { } o) return Results.NotFound();
            o["dtLettura"] = NowMs();
            return Json(new JsonObject { ["id"] = S(o, "idOrdineGiorno") });
        });
        // Extra work order for today (a GET that stores).
        api.MapGet("/odgs/saveOdgExtra", (HttpContext c) =>
        {
            var srv = db.Services.FirstOrDefault(v => S(v, "riga") == Q(c, "numeroServizio"));
            if (srv == null) return Json(Ko($"Servizio {Q(c, "numeroServizio")} non trovato"));
            if (db.Emp(Q(c, "idDipendente")) == null) return Json(Ko("Dipendente non trovato"));
            if (Q(c, "hhInizio") == null || Q(c, "hhFine") == null) return Json(Ko("Indicare l'orario di inizio e di fine"));
            var o = db.NewOdg(new JsonObject
            {
                ["idDipendente"] = Q(c, "idDipendente"), ["servizio"] = S(srv, "idServizio"), ["giorno"] = 0, ["hhInizio"] = Q(c, "hhInizio"),
                ["hhFine"] = Q(c, "hhFine"), ["codiceTurno"] = "EXT", ["nota"] = Q(c, "nota"), ["flExtra"] = true,
            });
            db.Odg.Add(o);
            return Json(Ok("Ordine del giorno extra inserito correttamente", S(o, "idOrdineGiorno")));
        });

        // ================= Requests: shift change and absences =================
        // flOpened=1, the only value the app sends, still lists closed requests: the app colours them by outcome.
        api.MapGet("/odgs/findRiepilogoCambioTurno", (HttpContext c) => Json(new JsonArray(db.ShiftChanges
            .Where(r => S(r["richiedente"], "id") == Q(c, "idDipendente") || S(r["sostituto"], "id") == Q(c, "idDipendente"))
            .OrderByDescending(r => S(r, "numero")).Select(r => (JsonNode)db.OutRequest(r)).ToArray())));
        api.MapPost("/odgs/saveRichiestaCambioTurno", A(async (HttpContext c) => Json(db.SaveShiftChange((JsonObject)await Body(c)))));
        // Answer the pending step of a request (workflow in Store.Answer).
        api.MapGet("/odgs/findStepByIdDip", (HttpContext c) =>
            Json(db.Answer(Q(c, "idDipendente"), Q(c, "idRichiesta"), Q(c, "idStep"), (int)(QL(c, "codiceCondizione") ?? 0))));
        // Spring-style page (0-based); flOpened=1 -> only open requests, 0 -> all; newest first.
        api.MapGet("/assenze/findRiepilogoAssenze", (HttpContext c) =>
        {
            var all = db.Absences.Where(a => S(a["richiedente"], "id") == Q(c, "idDipendente") && !(QL(c, "flOpened") == 1 && B(a, "flChiuso")))
                .OrderByDescending(a => S(a, "numero")).ToList();
            int page = (int)(QL(c, "page") ?? 0), size = (int)(QL(c, "size") ?? 0);
            var content = Page(all, page, size).Select(a => (JsonNode)db.OutRequest(a)).ToArray();
            int pages = size > 0 ? (all.Count + size - 1) / size : 1;
            return Json(new JsonObject
            {
                ["content"] = new JsonArray(content), ["totalPages"] = pages, ["totalElements"] = all.Count, ["last"] = page >= pages - 1,
                ["size"] = size, ["number"] = page, ["sort"] = null, ["first"] = page == 0, ["numberOfElements"] = content.Length,
            });
        });
        api.MapGet("/assenze/findTipiAssenza", () => List(db.AbsenceTypes));
        api.MapPost("/assenze/saveRichiestaAssenza", A(async (HttpContext c) => Json(db.SaveAbsence((JsonObject)await Body(c)))));
        api.MapPost("/assenze/annullaNuovaRichiestaAssenza", A(async (HttpContext c) => Json(db.CancelAbsence((JsonObject)await Body(c)))));

        // ================= Documents and deadlines =================
        // Notice board: published to the employee or to everybody, visible, not deleted; newest first.
        api.MapGet("/documenti/findDocumentiByIdDipendente", (HttpContext c) => List(Page(db.Documents
            .Where(d => (S(d, "idDipendente") == null || S(d, "idDipendente") == Q(c, "idDipendente")) && B(d, "flVisibile") && !(L(d, "dataCancellazione") <= NowMs()))
            .OrderByDescending(d => L(d, "dtPubblicazione")), QL(c, "pageNumber"), QL(c, "numElementForPage"))));
        // Pay slips, CUD, TFR with dataEfficacia in [dataMin, dataMax].
        api.MapGet("/documenti/findBustePaga", (HttpContext c) =>
        {
            long min = QL(c, "dataMin") ?? 0, max = QL(c, "dataMax") ?? 0;
            return List(Page(db.PaySlips.Where(d => S(d, "idDipendente") == Q(c, "idDipendente") && B(d, "flPubblicato") && InDays(d, "dataEfficacia", min, max))
                .OrderByDescending(d => L(d, "dataEfficacia")), QL(c, "pageNumber"), QL(c, "numElementForPage")));
        });
        // File id of a publication (tipoDocumento 4 = notice board, else pay-slip document id); marks it read.
        api.MapGet("/documenti/findDocumentoByIdPubblicazione", (HttpContext c) =>
        {
            var id = Q(c, "idPubblicazione");
            if (QL(c, "tipoDocumento") == 4)
            {
                if (db.Documents.FirstOrDefault(d => S(d, "idPubblicazione") == id) is not { } d) return Results.NotFound();
                d["dtLettura"] = NowMs();
                return Json(new JsonObject { ["id"] = S(d, "idFile") });
            }
            if (db.PaySlips.FirstOrDefault(d => S(d, "id") == id) is not { } p) return Results.NotFound();
            p["dataLettura"] = NowMs();
            return Json(new JsonObject { ["id"] = S(p, "idCedolino") });
        });
        api.MapGet("/documenti/findDocumentoDipendenteById", (HttpContext c) => db.PaySlips.FirstOrDefault(d => S(d, "id") == Q(c, "idDocumento")) is { } d ? Json(Pub(d)) : Results.NotFound());
        // Download opened in the browser: http://host:port/epw/reporting/download?id= (no credentials).
        app.MapGet("/epw/reporting/download", (HttpContext c) =>
        {
            var id = Q(c, "id");
            var name = S(db.Documents.FirstOrDefault(d => S(d, "idFile") == id), "nomeFile")
                ?? (db.PaySlips.FirstOrDefault(d => S(d, "idCedolino") == id) is { } p ? $"{S(p, "id")}.pdf" : null);
            // Any known file id gets a one-line UTF-8 text naming the document, sent as
            // application/octet-stream under the document's file name, instead of the document's
            // actual content.
            return name == null ? Results.NotFound() : Results.File(Encoding.UTF8.GetBytes($"Documento {name} (server stand-in)\n"), "application/octet-stream", name);
        });
        // Deadlines of a type.
        api.MapGet("/scadenze/findScadenze", (HttpContext c) =>
        {
            var t = Q(c, "tipoScadenza") ?? "";
            var l = db.Deadlines.Where(d => S(d, "idDipendente") == Q(c, "idDipendente") && string.Equals(S(d, "tipoScadenza"), t, StringComparison.OrdinalIgnoreCase))
                .OrderBy(d => L(d, "dtScadenza")).Select(Pub).ToList();
            l.ForEach(d => d["flPreavviso"] = L(d, "dtPreavviso") <= NowMs());
            return Json(new JsonArray(l.ToArray()));
        });

        // ================= Clockings and activities =================
        // Stored clockings; answers the ids stored (known ids again).
        api.MapPost("/operativo/timbrature/save-list", A(async (HttpContext c) =>
            Json(new JsonArray((await Body(c) as JsonArray ?? []).OfType<JsonObject>().Select(t => db.SaveClocking(t)).Where(id => id != null).Select(id => (JsonNode)id).ToArray()))));
        // Clockings of an employee (and badge) on the days [dataMin, dataMax], in time order.
        api.MapPost("/timbrature/riepilogo-timbrature", async (HttpContext c) =>
        {
            var f = await Body(c);
            var res = new JsonArray();
            foreach (var t in db.Clockings.Select(t => (t, when: Instant(S(t, "orarioTimbratura")) ?? DateTime.UtcNow)).OrderBy(x => x.when))
            {
                var local = t.when.ToLocalTime();
                if ((S(f, "idDipendente") != null && S(t.t, "idDipendente") != S(f, "idDipendente")) || (S(f, "numBadge") != null && S(t.t, "numBadge") != S(f, "numBadge"))
                    || !InDays(new JsonObject { ["d"] = Ms(local.Date) }, "d", L(f, "dataMin"), L(f, "dataMax"))) continue;
                var o = db.OdgById(S(t.t, "_idOdg"));
                res.Add(new JsonObject
                {
                    ["numBadge"] = S(t.t, "numBadge"), ["aliasDip"] = S(db.Emp(S(t.t, "idDipendente")), "alias"), ["orario"] = local.ToString("HH:mm"),
                    ["dataTimbratura"] = Ms(t.when), ["descrizioneOdg"] = S(o, "descrizione"), ["hhInizioOdg"] = S(o, "hhInizio"), ["hhFineOdg"] = S(o, "hhFine"),
                    ["giustificativoBadge"] = S(t.t, "causaleTimbratura"), ["isEntrata"] = B(t.t, "flagEntrata"),
                });
            }
            return Json(res);
        });
        // Does a service with this code (the NFC tag text) exist?
        api.MapGet("/timbrature/search-codice-servizio", (HttpContext c) => Json(db.Services.Any(v => S(v, "riga") == Q(c, "codiceServizio"))));
        // Extra activity on the employee's work order of that service today (else any of that service today).
        api.MapPut("/attivita/saveAttivitaExtra", async (HttpContext c) =>
        {
            var a = Clean(await Body(c) as JsonObject ?? []);
            var tipo = db.ActivityTypes.FirstOrDefault(t => S(t, "id") == S(a, "idTipoAttivita"));
            if (tipo == null) return Json(Ko("Selezionare un tipo di attività valido"));
            var today = db.Odg.Where(o => S(o, "idServizio") == S(a, "idServizio") && L(o, "dtOrdineGiorno") == DayMs(0)).ToList();
            var o = today.FirstOrDefault(o => S(o, "idDipendente") == S(a, "idDipendente")) ?? today.FirstOrDefault();
            if (o == null) return Json(Ko("Nessun ordine del giorno di oggi per il servizio indicato"));
            a["id"] = db.NextId("ATX"); a["codice"] ??= S(tipo, "codice"); a["descrizione"] ??= S(tipo, "descrizione");
            a["flEseguito"] = false; a["flExtra"] = true; a["lstTipoAttivita"] = null;
            o["lstAttivita"].AsArray().Add(a);
            return Json(Ok($"Attività {S(a, "descrizione")} aggiunta", S(a, "id")));
        });
        // Activities of a work order (each offering the activity-type catalogue for an extra one).
        api.MapGet("/attivita/findAttivitaByIdOdg", (HttpContext c) =>
        {
            var l = (db.OdgById(Q(c, "idOdg"))?["lstAttivita"] as JsonArray ?? []).OfType<JsonObject>().Select(Pub).ToList();
            l.ForEach(a => a["lstTipoAttivita"] = new JsonArray(db.ActivityTypes.Select(t => (JsonNode)Pub(t)).ToArray()));
            return Json(new JsonArray(l.ToArray()));
        });
        api.MapGet("/attivita/findAll", () => List(db.ActivityTypes));
    }
}
