// Stand-in for the company backend's data (EasyPlanWeb): the in-memory store behind the API in Program.cs,
// loaded from seed.json, plus the request workflow (absences, shift changes) and the clocking upload logic.
// Objects are kept as JsonObject in the exact JSON shape the app reads; keys starting with "_" are server-only
// and never sent. Dates are epoch milliseconds (date-only values: UTC midnight of the local calendar day).
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using static DipendenteServer.J;

namespace DipendenteServer;

public sealed class Store
{
    public JsonObject Company;
    public List<JsonObject> Users = [], Employees = [], Services = [], ActivityTypes = [], AbsenceTypes = [], Odg = [],
        Absences = [], ShiftChanges = [], Documents = [], PaySlips = [], Deadlines = [], Clockings = [], Logs = [],
        ExceptionLogs = [], PushRegistrations = [], RecoveryMails = [], ReportMails = [];
    int seq = 1000, numero = 0;
    /// <summary>Held while a request is served; a test may take it to read a consistent state.</summary>
    public readonly SemaphoreSlim Gate = new(1, 1);

    public string NextId(string prefix) => prefix + (++seq);

    public static Store Load(string path)
    {
        var seed = (JsonObject)Resolve(JsonNode.Parse(File.ReadAllText(path)));
        var s = new Store { Company = (JsonObject)seed["company"] };
        List<JsonObject> L(string k) => (seed[k] as JsonArray ?? []).OfType<JsonObject>().Select(o => (JsonObject)o.DeepClone()).ToList();
        s.AbsenceTypes = L("absenceTypes"); s.ActivityTypes = L("activityTypes"); s.Services = L("services");
        s.Employees = L("employees"); s.Users = L("users"); s.Documents = L("documents"); s.Deadlines = L("deadlines");
        foreach (var u in s.Users)
            foreach (var so in (u["lstSoggetti"] as JsonArray ?? []).OfType<JsonObject>())
                so["numBadge"] ??= S(s.Emp(S(so, "idDipendente")), "_numBadge");
        foreach (var o in L("odg")) s.Odg.Add(s.NewOdg(o));
        foreach (var t in L("timbrature")) s.SaveClocking(t);
        foreach (var e in s.Employees) s.GeneratePaySlips(e);
        foreach (var a in L("absences"))
        {
            var r = s.SaveAbsence(a);
            var id = S(r, "oggettoResult") ?? throw new Exception("seed absence: " + S(r, "message"));
            s.Settle(id, I(a, "_stato") ?? -1);
        }
        foreach (var c in L("shiftChanges"))
        {
            c["dettagli"] = new JsonArray(c["_odg"].AsArray().Select(x => (JsonNode)new JsonObject { ["idOrdineGiorno"] = S(x) }).ToArray());
            var r = s.SaveShiftChange(c);
            var id = S(r, "oggettoResult") ?? throw new Exception("seed shift change: " + S(r, "message"));
            s.Settle(id, I(c, "_stato") ?? 21);
        }
        return s;
    }

    // Brings a seeded request to the stated state through the same workflow the API uses.
    void Settle(string id, int stato)
    {
        var r = Request(id);
        string rich = S(r["richiedente"], "id"), sost = S(r["sostituto"], "id");
        if (stato == 7) Answer(rich, id, null, 7);
        else if (stato == 6) { Pending(r)["codiceCondizione"] = 6; r["codiceCondizione"] = 6; r["flChiuso"] = true; }
        else if (stato == 22) Answer(sost, id, null, 1);
        else if (stato is 1 or 2) { if (sost != null && stato == 1) Answer(sost, id, null, 1); Answer(sost ?? rich, id, null, stato); }
    }

    // ---------- lookups ----------
    public JsonObject Emp(string id) => id == null ? null : Employees.FirstOrDefault(e => S(e, "id") == id);
    public JsonObject OdgById(string id) => id == null ? null : Odg.FirstOrDefault(o => S(o, "idOrdineGiorno") == id);
    public JsonObject Request(string id) => Absences.Concat(ShiftChanges).FirstOrDefault(r => S(r, "id") == id);
    public JsonObject User(string username) => Users.FirstOrDefault(u => S(u, "username") == username);

    public bool Flag(string idDip, string code)
    {
        var f = (Emp(idDip)?["_flags"] as JsonObject)?[code];
        return f != null ? (bool)f : B(Company["funzioni"]?[code], "default");
    }

    // ---------- work orders ----------
    // Seed/extra work order -> the app's OrdineDelGiorno shape.
    public JsonObject NewOdg(JsonObject x)
    {
        var emp = Emp(S(x, "idDipendente"));
        var srv = Services.FirstOrDefault(v => S(v, "idServizio") == S(x, "servizio") || S(v, "riga") == S(x, "servizio"));
        long day = DayMs(I(x, "giorno") ?? 0);
        var id = S(x, "id") ?? NextId("OX");
        var o = new JsonObject
        {
            ["id"] = id, ["idOrdineGiorno"] = id, ["idServizio"] = S(srv, "idServizio"), ["matricola"] = S(emp, "matricola"),
            ["codiceFiscale"] = S(emp, "codiceFiscale"), ["riga"] = S(srv, "riga"), ["alias"] = S(emp, "alias"),
            ["dtOrdineGiorno"] = day, ["hhInizio"] = S(x, "hhInizio"), ["hhFine"] = S(x, "hhFine"),
            ["codiceTurno"] = S(x, "codiceTurno"), ["codiceTurnoVis"] = S(x, "codiceTurno"), ["descrizione"] = S(srv, "descrizione"),
            ["nota"] = S(x, "nota"), ["idSegmentoDip"] = S(emp, "idSegmento"), ["idNodoAssociato"] = S(srv, "idNodoAssociato"),
            ["idDipendente"] = S(emp, "id"), ["dtLettura"] = B(x, "letto") ? day + 6 * 3600000L : null,
            ["dtPaghe"] = DayMs((I(x, "giorno") ?? 0) + (I(x, "giornoPaghe") ?? 0)), ["flMostraVentiquattro"] = false,
            ["flScavallo"] = B(x, "flScavallo"), ["flAnnullato"] = B(x, "flAnnullato"), ["lstAttivita"] = new JsonArray(),
            ["countTimbraturaEntrata"] = 0, ["countTimbraturaUscita"] = 0, ["flExtraCreato"] = B(x, "flExtra"), ["flExtra"] = B(x, "flExtra"),
        };
        int n = 0;
        foreach (var ta in (srv?["attivita"] as JsonArray ?? []).Select(a => ActivityTypes.FirstOrDefault(t => S(t, "id") == S(a))).Where(t => t != null))
            o["lstAttivita"].AsArray().Add(new JsonObject
            {
                ["id"] = $"{id}-A{++n}", ["idTipoAttivita"] = S(ta, "id"), ["codice"] = S(ta, "codice"), ["descrizione"] = S(ta, "descrizione"),
                ["idServizio"] = S(srv, "idServizio"), ["idNodoAssociato"] = S(srv, "idNodoAssociato"), ["idDipendente"] = S(emp, "id"),
                ["flEseguito"] = false, ["flAbilitaReportApp"] = B(srv, "flReport") && n == 1, ["flExtra"] = false,
            });
        return o;
    }

    public static List<JsonObject> SortOdg(IEnumerable<JsonObject> l, string sortingField) =>
        (sortingField ?? "").Contains("DtOrdineGiorno", StringComparison.OrdinalIgnoreCase)
            ? l.OrderBy(o => L(o, "dtOrdineGiorno")).ThenBy(o => S(o, "hhInizio")).ToList()
            : l.OrderByDescending(o => L(o, "dtOrdineGiorno")).ThenBy(o => S(o, "hhInizio")).ToList();

    // ---------- clockings (operativo/timbrature/save-list) ----------
    public string SaveClocking(JsonObject t)
    {
        var id = S(t, "id");
        if (id == null) return null;
        if (Clockings.Any(c => S(c, "id") == id)) return id;           // idempotent: already stored
        // A service code read offline by NFC is checked here (the app could not): unknown ones are not stored nor confirmed.
        if (S(t, "numServizio") is string ns && !Services.Any(v => S(v, "riga") == ns)) return null;
        t = Clean(t);
        JsonObject odg = null;
        if (S(t, "jsonOdgExtraCreato") is string js && JsonNode.Parse(js) is JsonObject ex)
        {
            ex = Clean(ex);
            odg = OdgById(S(ex, "idOrdineGiorno") ?? S(ex, "id"));
            if (odg == null)
            {
                var eid = S(ex, "idOrdineGiorno") ?? S(ex, "id") ?? NextId("OX");
                ex["id"] = ex["idOrdineGiorno"] = eid; ex["flExtra"] = true; ex["flExtraCreato"] = true;
                ex["countTimbraturaEntrata"] = 0; ex["countTimbraturaUscita"] = 0; ex["lstAttivita"] ??= new JsonArray();
                Odg.Add(odg = ex);
            }
        }
        var when = Instant(S(t, "orarioTimbratura")) ?? DateTime.UtcNow;
        long day = Ms(when.ToLocalTime().Date);
        odg ??= OdgById(S(t, "idOdgAssociato")) ?? (S(t, "numServizio") == null ? null : Odg.FirstOrDefault(o =>
            S(o, "idDipendente") == S(t, "idDipendente") && S(o, "riga") == S(t, "numServizio") && L(o, "dtOrdineGiorno") == day));
        if (odg != null)
        {
            t["_idOdg"] = S(odg, "idOrdineGiorno");
            var k = B(t, "flagEntrata") ? "countTimbraturaEntrata" : "countTimbraturaUscita";
            odg[k] = (I(odg, k) ?? 0) + 1;
            if (S(t, "notaOdg") is string nota) odg["nota"] = nota;
            if (S(t, "lstAttivitaDaSalvare") is string la && JsonNode.Parse(la) is JsonArray acts)
                foreach (var a in acts.OfType<JsonObject>().Select(Clean))
                {
                    var list = odg["lstAttivita"].AsArray();
                    var cur = list.OfType<JsonObject>().FirstOrDefault(x => S(a, "id") != null && S(x, "id") == S(a, "id"));
                    if (cur == null) { a["id"] ??= NextId("ATX"); a["flExtra"] = true; list.Add(a); continue; }
                    foreach (var p in new[] { "flEseguito", "timeInizio", "timeFine" })
                        if (a.ContainsKey(p)) cur[p] = a[p]?.DeepClone();
                }
        }
        if (S(t, "mailDestinazioneRapporto") is string mail)
            ReportMails.Add(new JsonObject { ["to"] = mail, ["idOrdineGiorno"] = S(odg, "idOrdineGiorno"), ["idTimbratura"] = id });
        Clockings.Add(t);
        return id;
    }

    // ---------- pay slips: one per month for the last N months, plus CUD and TFR of past years ----------
    void GeneratePaySlips(JsonObject e)
    {
        int n = I(e, "_bustePagaMesi") ?? 0;
        if (n == 0) return;
        var idDip = S(e, "id");
        var first = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        string[] mesi = ["Gennaio", "Febbraio", "Marzo", "Aprile", "Maggio", "Giugno", "Luglio", "Agosto", "Settembre", "Ottobre", "Novembre", "Dicembre"];
        JsonObject Doc(string id, DateTime eff, int tipo, string cod, string descr, bool letto) => new()
        {
            ["id"] = id, ["mensilita"] = new JsonObject { ["id"] = cod, ["codice"] = cod, ["descrizione"] = descr },
            ["dataEfficacia"] = Ms(eff), ["idDipendente"] = idDip, ["idCedolino"] = "F-" + id, ["flPubblicato"] = true,
            ["flMailInviata"] = true, ["dataLettura"] = letto ? Ms(eff.AddDays(2)) : null, ["dataModifica"] = Ms(eff), ["tipoDocAmm"] = tipo, ["icon"] = null,
        };
        for (int i = 1; i <= n; i++)
        {
            var m = first.AddMonths(-i);
            PaySlips.Add(Doc($"BP-{idDip}-{m:yyyyMM}", m.AddDays(26), 0, m.ToString("MM"), $"{mesi[m.Month - 1]} {m.Year}", i > 2));
        }
        for (int y = first.AddMonths(-n).Year; y < DateTime.Now.Year; y++)
        {
            if (new DateTime(y + 1, 3, 16) <= DateTime.Now) PaySlips.Add(Doc($"CUD-{idDip}-{y}", new DateTime(y + 1, 3, 16), 1, "CUD", "CUD " + y, true));
            if (new DateTime(y + 1, 1, 31) <= DateTime.Now) PaySlips.Add(Doc($"TFR-{idDip}-{y}", new DateTime(y + 1, 1, 31), 2, "TFR", "TFR " + y, true));
        }
    }

    // ---------- requests: absences (tipo 1) and shift changes (tipo 2) ----------
    public JsonObject NewStep(JsonObject r, int tipo, int cond, string idDip, string msg)
    {
        var steps = r["steps"].AsArray();
        long now = NowMs();
        var st = new JsonObject
        {
            ["id"] = $"{S(r, "id")}-S{steps.Count + 1}", ["idRichiesta"] = S(r, "id"), ["codiceTipoStepRichiesta"] = tipo,
            ["codiceCondizione"] = cond, ["messaggio"] = msg, ["idDIpendente"] = idDip, ["idUtenteTelvemex"] = null,
            ["nomeUtente"] = idDip == null ? "Operatore" : S(Emp(idDip), "alias"), ["dataInserimento"] = now, ["dataModifica"] = now,
        };
        steps.Add(st);
        return st;
    }

    // The step waiting for an answer: the last one of an acceptance type with condition 0.
    public static JsonObject Pending(JsonObject r) => r["steps"].AsArray().OfType<JsonObject>().LastOrDefault(s =>
        I(s, "codiceCondizione") == 0 && I(s, "codiceTipoStepRichiesta") is 11 or 21 or 22);

    public JsonObject SaveAbsence(JsonObject b)
    {
        var emp = Emp(S(b, "idDipendenteRichiedente"));
        var tipo = AbsenceTypes.FirstOrDefault(t => S(t, "id") == S(b, "idTipoAssenza"));
        long? di = L(b, "dataInizio"), df = L(b, "dataFine");
        string hi = S(b, "hhInizio"), hf = S(b, "hhFine");
        if (emp == null) return Ko("Dipendente non trovato");
        if (tipo == null) return Ko("Tipo di assenza non valido");
        if (di == null || df == null || DayOf(df.Value) < DayOf(di.Value)) return Ko("Le date della richiesta non sono valide");
        bool ore = B(tipo, "flOre");
        TimeSpan a0 = default, a1 = default;
        if (ore && (!TimeSpan.TryParse(hi, out a0) || !TimeSpan.TryParse(hf, out a1) || a1 <= a0)) return Ko("L'orario della richiesta non è valido");
        if (!ore) hi = hf = null;
        foreach (var a in Absences.Where(a => S(a["richiedente"], "id") == S(emp, "id") && I(a, "codiceCondizione") <= 1))
        {
            if (DayOf(L(a, "dataInizio").Value) > DayOf(df.Value) || DayOf(di.Value) > DayOf(L(a, "dataFine").Value)) continue;
            if (!ore || S(a, "hhInizio") == null || (TimeSpan.Parse(S(a, "hhInizio")) < a1 && a0 < TimeSpan.Parse(S(a, "hhFine"))))
                return Ko($"Esiste già la richiesta n. {S(a, "numero")} nel periodo indicato");
        }
        var id = S(b, "_id") ?? NextId("RA");
        var num = (++numero).ToString("D6");
        var r = new JsonObject
        {
            ["id"] = id, ["idRichiesta"] = id, ["idRichiestaAssenza"] = id, ["numero"] = num, ["codiceTipoRichiesta"] = 1,
            ["flChiuso"] = false, ["dataInserimento"] = NowMs(), ["richiedente"] = Pub(emp), ["tipoAssenza"] = Pub(tipo),
            ["dataInizio"] = DayOf(di.Value) * Day, ["dataFine"] = DayOf(df.Value) * Day, ["hhInizio"] = hi, ["hhFine"] = hf,
            ["nota"] = S(b, "nota"), ["steps"] = new JsonArray(), ["codiceCondizione"] = -1, ["flVisibileAccettazioneAuto"] = false,
        };
        NewStep(r, 10, 0, S(emp, "id"), "Richiesta inserita");
        NewStep(r, 11, 0, null, "In attesa di accettazione dell'azienda");
        Absences.Add(r);
        return Ok($"Richiesta n. {num} inserita correttamente", id);
    }

    public JsonObject CancelAbsence(JsonObject b)
    {
        var r = Absences.FirstOrDefault(a => S(a, "id") == (S(b, "idRichiesta") ?? S(b, "idRichiestaAssenza") ?? S(b, "id")));
        if (r == null) return Ko("Richiesta non trovata");
        if (I(r, "codiceCondizione") >= 0 || Pending(r) == null) return Ko($"La richiesta n. {S(r, "numero")} non può più essere annullata");
        Pending(r)["codiceCondizione"] = 7;
        r["codiceCondizione"] = 7; r["flChiuso"] = true;
        return Ok($"Richiesta n. {S(r, "numero")} annullata", S(r, "id"));
    }

    public JsonObject SaveShiftChange(JsonObject b)
    {
        var ric = Emp(S(b, "idDipendenteRichiedente"));
        var sos = Emp(S(b, "idDipendenteSostituto"));
        if (ric == null || sos == null || ric == sos) return Ko("Richiedente o sostituto non validi");
        var det = new JsonArray();
        var seen = new HashSet<string>();
        foreach (var d in (b["dettagli"] as JsonArray ?? []).OfType<JsonObject>())
        {
            var oid = S(d, "idOrdineGiorno");
            if (oid == null || !seen.Add(oid)) continue;
            var o = OdgById(oid);
            if (o == null) return Ko($"Ordine del giorno {oid} non trovato");
            var owner = S(o, "idDipendente");
            if (owner != S(ric, "id") && owner != S(sos, "id")) return Ko($"L'ordine del giorno {oid} non appartiene al richiedente né al sostituto");
            if (B(o, "flAnnullato")) return Ko($"L'ordine del giorno {oid} è annullato");
            if (ShiftChanges.Any(x => I(x, "codiceCondizione") < 0 && x["dettagli"].AsArray().Any(y => S(y, "_idOdg") == oid)))
                return Ko($"L'ordine del giorno {oid} è già in una richiesta di cambio turno aperta");
            det.Add(new JsonObject { ["id"] = NextId("CTD"), ["_idOdg"] = oid, ["flConfermato"] = false, ["idSegmento"] = S(o, "idSegmentoDip"), ["idDipendente"] = owner });
        }
        long? DateOf(JsonObject e) => det.OfType<JsonObject>().Where(d => S(d, "idDipendente") == S(e, "id")).Select(d => L(OdgById(S(d, "_idOdg")), "dtOrdineGiorno")).FirstOrDefault();
        var dr = DateOf(ric);
        if (dr == null) return Ko("Selezionare almeno un ordine del giorno del richiedente");
        var id = S(b, "_id") ?? NextId("CT");
        var num = (++numero).ToString("D6");
        var r = new JsonObject
        {
            ["id"] = id, ["idRichiesta"] = id, ["idRichiestaCambioTurno"] = id, ["numero"] = num, ["codiceTipoRichiesta"] = 2,
            ["flChiuso"] = false, ["richiedente"] = Pub(ric), ["dataRichiedente"] = dr, ["sostituto"] = Pub(sos),
            ["dataSostituto"] = DateOf(sos) ?? dr, ["nota"] = S(b, "nota"), ["dettagli"] = det, ["steps"] = new JsonArray(), ["codiceCondizione"] = -1,
        };
        NewStep(r, 20, 0, S(ric, "id"), S(b, "nota") ?? "Richiesta di cambio turno inserita");
        NewStep(r, 21, 0, S(sos, "id"), "In attesa di accettazione del sostituto");
        ShiftChanges.Add(r);
        return Ok($"Richiesta n. {num} inserita correttamente", id);
    }

    // odgs/findStepByIdDip: idDip answers the pending step of a request with 1 ACCETTO, 2 RIFIUTO or 7 (requester cancels).
    // Step 21 is answered by the substitute only; steps 11 (company acceptance of an absence) and 22 (segment
    // operator's authorisation) stand for the back office and may be answered by any authenticated caller.
    public JsonObject Answer(string idDip, string idRich, string idStep, int cond)
    {
        var r = Request(idRich);
        if (r == null) return Res(2, "Richiesta non trovata", null, false);
        var p = Pending(r);
        if (p == null || I(r, "codiceCondizione") >= 0) return Res(2, "La richiesta non è in attesa di risposta", r, false);
        if (!string.IsNullOrEmpty(idStep) && S(p, "id") != idStep) return Res(2, "Il passo indicato non è quello in attesa di risposta", r, false);
        string rich = S(r["richiedente"], "id"), sost = S(r["sostituto"], "id");
        long now = NowMs();
        if (cond == 7)
        {
            if (idDip != rich) return Res(2, "Solo il richiedente può annullare la richiesta", r, false);
            p["codiceCondizione"] = 7; p["dataModifica"] = now; r["codiceCondizione"] = 7; r["flChiuso"] = true;
            return Res(1, "Richiesta annullata", r, false);
        }
        if (cond != 1 && cond != 2) return Res(2, "Condizione non valida", r, false);
        int tipo = I(p, "codiceTipoStepRichiesta") ?? 0;
        if (tipo == 21 && idDip != sost) return Res(2, "La richiesta attende la risposta del dipendente sostituto", r, false);
        p["codiceCondizione"] = cond; p["dataModifica"] = now; p["messaggio"] = cond == 1 ? "Accettata" : "Rifiutata";
        if (cond == 2)
        {
            r["codiceCondizione"] = 2; r["flChiuso"] = true;
            NewStep(r, tipo == 11 ? 13 : 24, 3, rich, "Richiesta rifiutata");
            return Res(1, "Richiesta rifiutata", r, false);
        }
        bool auto = false;
        if (tipo == 11) { NewStep(r, 12, 1, null, "Assenza registrata"); NewStep(r, 13, 3, rich, "Richiesta accettata"); auto = true; }
        else if (tipo == 21 && !Flag(rich, "OPE2")) NewStep(r, 22, 0, null, "In attesa di autorizzazione dell'operativo di segmento");
        else
        {
            NewStep(r, 23, tipo == 21 ? 4 : 5, null, "Scambio dei servizi eseguito");
            foreach (var d in r["dettagli"].AsArray().OfType<JsonObject>())
            {
                var o = OdgById(S(d, "_idOdg"));
                var to = Emp(S(d, "idDipendente") == rich ? sost : rich);
                foreach (var (k, v) in new[] { ("idDipendente", "id"), ("alias", "alias"), ("matricola", "matricola"), ("codiceFiscale", "codiceFiscale"), ("idSegmentoDip", "idSegmento") })
                    o[k] = S(to, v);
                d["flConfermato"] = true;
            }
            NewStep(r, 24, 3, rich, "Notifica al richiedente");
            NewStep(r, 25, 3, sost, "Notifica al sostituto");
            auto = tipo == 21;
        }
        if (tipo != 21 || auto) { r["codiceCondizione"] = 1; r["flChiuso"] = true; }
        return Res(1, I(r, "codiceCondizione") == 1 ? "Richiesta completata" : "Richiesta accettata", r, auto);
    }

    JsonObject Res(int status, string msg, JsonObject r, bool auto) => new()
    {
        ["id"] = S(r, "id"), ["resultStatus"] = status, ["message"] = msg,
        ["reqCambTrn"] = r != null && I(r, "codiceTipoRichiesta") == 2 ? OutRequest(r) : null,
        ["reqAssenza"] = r != null && I(r, "codiceTipoRichiesta") == 1 ? OutRequest(r) : null, ["autoNext"] = auto,
    };

    // A request as sent: shift-change details carry the current work order.
    public JsonObject OutRequest(JsonObject r)
    {
        var c = (JsonObject)r.DeepClone();
        foreach (var d in (c["dettagli"] as JsonArray ?? []).OfType<JsonObject>())
            d["ordineDelGiorno"] = Pub(OdgById(S(d, "_idOdg")));
        Strip(c);
        return c;
    }
}

// JSON and date helpers.
public static class J
{
    public const long Day = 86400000L;
    public static readonly DateTime Epoch = new(1970, 1, 1);
    public static long Ms(DateTime d) => (long)(d - Epoch).TotalMilliseconds;   // ignores Kind, as the app does
    public static long NowMs() => Ms(DateTime.UtcNow);
    public static long DayMs(int offset) => Ms(DateTime.Now.Date.AddDays(offset));
    public static long DayOf(long ms) => (long)Math.Floor(ms / (double)Day);
    public static DateTime? Instant(string s) => DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var d) ? d.UtcDateTime : null;

    public static string S(JsonNode n) => n is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
    public static string S(JsonNode o, string k) => o is JsonObject j ? S(j[k]) : null;
    public static long? L(JsonNode o, string k)
    {
        var s = S(o, k);
        return long.TryParse(s, out var x) ? x : double.TryParse(s, CultureInfo.InvariantCulture, out var d) ? (long)d : null;
    }
    public static int? I(JsonNode o, string k) => (int?)L(o, k);
    public static bool B(JsonNode o, string k) => o is JsonObject j && j[k] is JsonValue v && (v.TryGetValue<bool>(out var b) ? b : bool.TryParse(S(v), out b) && b);

    public static JsonObject Ok(string msg, string id) => new()
    {
        ["warning"] = null, ["tipoResult"] = "ok", ["message"] = msg, ["oggettoResult"] = id, ["lstOggetti"] = null, ["lstMessageResult"] = new JsonArray(), ["result"] = null,
    };
    public static JsonObject Ko(string msg) => new()
    {
        ["warning"] = null, ["tipoResult"] = "ko", ["message"] = msg, ["oggettoResult"] = null, ["lstOggetti"] = null, ["lstMessageResult"] = new JsonArray(msg), ["result"] = null,
    };

    // Copy without server-only "_" keys.
    public static JsonObject Pub(JsonObject o)
    {
        if (o == null) return null;
        var c = (JsonObject)o.DeepClone();
        Strip(c);
        return c;
    }
    public static void Strip(JsonNode n)
    {
        if (n is JsonObject o)
        {
            foreach (var k in o.Where(p => p.Key.StartsWith('_')).Select(p => p.Key).ToList()) o.Remove(k);
            foreach (var p in o) Strip(p.Value);
        }
        else if (n is JsonArray a) foreach (var x in a) Strip(x);
    }

    // Copy of a body without the app's UI-only properties (PascalCase, e.g. ColorOdg, FullDescrizione).
    public static JsonObject Clean(JsonObject o)
    {
        var c = (JsonObject)o.DeepClone();
        void Rec(JsonNode n)
        {
            if (n is JsonObject j)
            {
                foreach (var k in j.Where(p => char.IsUpper(p.Key[0]) || p.Key.StartsWith('_')).Select(p => p.Key).ToList()) j.Remove(k);
                foreach (var p in j) Rec(p.Value);
            }
            else if (n is JsonArray a) foreach (var x in a) Rec(x);
        }
        Rec(c);
        return c;
    }

    // Seed strings "@N" = today+N days (epoch ms), "@NTHH:mm" = that local time as an ISO UTC string, "@yyyy-MM-dd" = that date.
    public static JsonNode Resolve(JsonNode n)
    {
        if (n is JsonObject o)
            foreach (var k in o.Select(p => p.Key).ToList()) { var v = Resolve(o[k]); if (!ReferenceEquals(v, o[k])) o[k] = v; }
        else if (n is JsonArray a)
            for (int i = 0; i < a.Count; i++) { var v = Resolve(a[i]); if (!ReferenceEquals(v, a[i])) a[i] = v; }
        else if (n is JsonValue jv && jv.TryGetValue<string>(out var s) && s.StartsWith('@'))
        {
            var m = Regex.Match(s, @"^@([+-]?\d+)(?:T(\d\d:\d\d))?$");
            if (!m.Success) return JsonValue.Create(Ms(DateTime.Parse(s[1..], CultureInfo.InvariantCulture)));
            var d = DateTime.Now.Date.AddDays(int.Parse(m.Groups[1].Value));
            if (!m.Groups[2].Success) return JsonValue.Create(Ms(d));
            return JsonValue.Create(d.Add(TimeSpan.Parse(m.Groups[2].Value)).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"));
        }
        return n;
    }
}
