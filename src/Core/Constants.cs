/*
 * Holds the strings used to reach the backend REST service: controller path segments, relative
 * endpoint paths, query-string templates, HTTP method tags and the Conduit host settings. Segments
 * are joined at compile time into relative paths such as
 * "dipendenti/findStepByIdDip?idDipendente={0}". A caller fills the numbered placeholders with
 * string.Format before sending. Only the nested CONDUIT block yields absolute addresses, and only
 * its ADDRESS property is computed at run time.
 */
namespace DipendenteAppCross.Core
{
    public static class Constants
    {
        /// <summary>
        /// A const value is copied into each compiled caller, so a change takes effect only after
        /// the referencing code is rebuilt; the same holds for every const below.
        /// </summary>
        public const int MAX_RESPONSE_CONTENT_BUFFER_SIZE = 256000;
        /// <summary>
        /// Segments carry no leading or trailing slash because the endpoint constants add the
        /// single '/' between segment and action; a slash added here would give '//' in every path
        /// built on it.
        /// </summary>
        public const string REST_API_CONTROLLER_DIPENDENTI = "dipendenti";
        public const string REST_API_CONTROLLER_ODGS = "odgs";
        public const string REST_API_CONTROLLER_ASSENZE = "assenze";
        public const string REST_API_CONTROLLER_DOCUMENTI = "documenti";
        public const string REST_API_CONTROLLER_TURNI = "turni";
        public const string REST_API_CONTROLLER_SCADENZE = "scadenze";
        public const string REST_API_CONTROLLER_TIMBRATURE = "timbrature";
        public const string REST_API_CONTROLLER_ATTIVITA = "attivita";
        public const string REST_API_CONTROLLER_NOTIFICHE = "notifiche";
        public const string REST_API_CONTROLLER_PROFILAZIONE = "profilazione";
        /// <summary>
        /// This segment already contains a slash, so paths built on it have three parts:
        /// REST_SAVE_TIMRATURE_DIPENDENTE becomes "operativo/timbrature/save-list".
        /// </summary>
        public const string REST_API_CONTROLLER_OPERATIVO = "operativo/timbrature";
        public const string REST_API_CONTROLLER_APPS = "apps";
        public const string REST_API_CONTROLLER_PUBLIC = "public";
        public const string REST_API_CONTROLLER_USERS = "users";

        //REST_API URL
        public const string REST_API_DIPENDENTI_URL = REST_API_CONTROLLER_DIPENDENTI;
        /// <summary>
        /// Each alias equals its controller segment exactly. Most endpoints build on these aliases,
        /// but the timbrature and users endpoints use the controller segments directly.
        /// </summary>
        public const string REST_API_ODGS_URL = REST_API_CONTROLLER_ODGS;
        public const string REST_API_ASSENZE_URL = REST_API_CONTROLLER_ASSENZE;
        public const string REST_API_DOCUMENTI_URL = REST_API_CONTROLLER_DOCUMENTI;
        public const string REST_API_TURNI_URL = REST_API_CONTROLLER_TURNI;
        public const string REST_API_SCADENZE_URL = REST_API_CONTROLLER_SCADENZE;
        public const string REST_API_ATTIVITA_URL = REST_API_CONTROLLER_ATTIVITA;
        public const string REST_API_NOTIFICHE_URL = REST_API_CONTROLLER_NOTIFICHE;
        public const string REST_API_PROFILAZIONE_URL = REST_API_CONTROLLER_PROFILAZIONE;
        public const string REST_API_OPERATIVO_URL = REST_API_CONTROLLER_OPERATIVO;

        public const string REST_API_APPS = REST_API_CONTROLLER_APPS;
        public const string REST_API_PUBLIC = REST_API_CONTROLLER_PUBLIC;

        /// <summary>
        /// The public endpoints have no placeholders and are used as they stand, e.g.
        /// "public/application-info".
        /// </summary>
        public const string REST_FIND_VERSIONE_APP_BE = REST_API_PUBLIC + "/" + "application-info";

        public const string REST_FIND_VERSIONE_APP = REST_API_PUBLIC + "/" + "app-configuration";

        public const string REST_SAVE_LOG_APPS = REST_API_PUBLIC + "/" + "logs-exceptions";
        public const string REST_SAVE_LOGGING_APPS = REST_API_PUBLIC + "/" + "logs";
        public const string REST_RECOVERY_PASSWORD = REST_API_CONTROLLER_USERS + "/" + "recovery";

        /// <summary>
        /// Placeholders are composite-format indexes, so string.Format(REST_FIND_APP_ATTIVA, "X")
        /// yields "apps/search?codiceApp=X". Values are inserted unchanged, so '&amp;', '=' or
        /// spaces must be escaped beforehand or they split the query.
        /// </summary>
        public const string REST_FIND_APP_ATTIVA = REST_API_APPS + "/" + "search?codiceApp={0}";

        public const string REST_FIND_INFO_DIPENDENTE_BY_ID_DIPENDENTE = REST_API_DIPENDENTI_URL + "/" + "findInfoDipendenteByIdDipendente?idDipendente={0}";
        /// <summary>
        /// The GET form takes username and password as {0} and {1} in the query, while the POST
        /// form below has no placeholders.
        /// </summary>
        public const string REST_FIND_USER_BY_CREDENTIALS_GET = REST_API_DIPENDENTI_URL + "/" + "findUserByCredentialsGet?username={0}&password={1}";
        public const string REST_FIND_USER_BY_CREDENTIALS_POST = REST_API_DIPENDENTI_URL + "/" + "findUserByCredentialsPost";
        public const string REST_FIND_STEP_BY_ID_DIPENDENTE = REST_API_DIPENDENTI_URL + "/" + "findStepByIdDip?idDipendente={0}";
        public const string REST_FIND_INFO_DIPENDENTI = REST_API_DIPENDENTI_URL + "/" + "findInfoDipendenti?idNodo={0}&data={1}";
        /// <summary>
        /// string.Format(REST_FIND_VISUALIZZA_TURNO, 42, a, b) gives
        /// "turni/findVisualizzaTurno?idDipendente=42&amp;dataMin=a&amp;dataMax=b". How dates
        /// render into {1} and {2} depends on the argument type and the current culture.
        /// </summary>
        public const string REST_FIND_VISUALIZZA_TURNO = REST_API_TURNI_URL + "/" + "findVisualizzaTurno?idDipendente={0}&dataMin={1}&dataMax={2}";
        public const string REST_FIND_INDISPONIBILITA_TESTATA = REST_API_TURNI_URL + "/" + "findIndisponibilitaTestata?idDipendente={0}&dataMese={1}";
        public const string REST_SAVE_INDISPONIBILITA_TESTATA = REST_API_TURNI_URL + "/" + "saveIndisponibilitaTestata";
        public const string REST_FIND_INDISPONIBILITA = REST_API_TURNI_URL + "/" + "findIndisponibilita?idDipendente={0}&dataMin={1}&dataMax={2}";
        public const string REST_SAVE_INDISPONIBILITA = REST_API_TURNI_URL + "/" + "saveIndisponibilita";
        public const string REST_FIND_OPERATIVITA_DIPENDENTE = REST_API_TURNI_URL + "/" + "findOperativitaDipendenteByIdDipendente?idDipendente={0}";

        /// <summary>
        /// There are nine placeholders, {0} to {8}, so string.Format needs at least nine arguments
        /// here or it throws FormatException.
        /// </summary>
        public const string REST_FIND_ODG = REST_API_ODGS_URL + "/" + "findOdg?idDipendente={0}&dataMin={1}&dataMax={2}&numeroServizio={3}&pageNumber={4}&numElementForPage={5}&flEscludiAnnullati={6}&flCaricaOdgByDtPaghe={7}&sortingField={8}";
        public const string REST_SAVE_LETTURA_PUBBLICAZIONE_BY_ID = REST_API_ODGS_URL + "/" + "saveLetturaPubblicazioneById";
        public const string REST_FIND_RIEPILOGO_CAMBIO_TURNO = REST_API_ODGS_URL + "/" + "findRiepilogoCambioTurno?idDipendente={0}&flOpened={1}";
        public const string REST_FIND_DIPENDENTE_RECINTO_BY_ID_DIPENDENTE = REST_API_ODGS_URL + "/" + "findDipendenteRecintoByIdDipendente?idDipendente={0}";
        public const string REST_CREAZIONE_CAMBIO_TURNO = REST_API_ODGS_URL + "/" + "saveRichiestaCambioTurno";
        public const string REST_GESTISCI_CAMBIO_TURNO = REST_API_ODGS_URL + "/" + "findStepByIdDip?idDipendente={0}&idRichiesta={1}&idStep={2}&codiceCondizione={3}";
        /// <summary>
        /// Here idDipendente is {3}, not {0} as in most templates, so the argument order differs.
        /// </summary>
        public const string REST_FIND_ODG_QUASATO = REST_API_ODGS_URL + "/" + "findOdgQuasato?dataMin={0}&dataMax={1}&numeroServizio={2}&idDipendente={3}&flFiltroDipendente={4}&numBadge={5}";
        public const string REST_FIND_ODG_BY_ID = REST_API_ODGS_URL + "/" + "findOdgById?idOdg={0}";
        public const string REST_FIND_ODG_RICERCA = REST_API_ODGS_URL + "/" + "findOdgRicerca?dataMin={0}&dataMax={1}&descrizione={2}&flEscludiAnnullati={3}&flCaricaOdgByDtPaghe={4}&sortingField={5}";
        public const string REST_SAVE_ODG_EXTRA = REST_API_ODGS_URL + "/" + "saveOdgExtra?numeroServizio={0}&hhInizio={1}&hhFine={2}&nota={3}&idDipendente={4}";

        /// <summary>
        /// It has the same six leading parameters as REST_FIND_ODG, without the three trailing
        /// filter and sort parameters.
        /// </summary>
        public const string REST_FIND_ODG_BY_ID_DIP = REST_API_ODGS_URL + "/" + "findOdgByIdDipendente?idDipendente={0}&dataMin={1}&dataMax={2}&numeroServizio={3}&pageNumber={4}&numElementForPage={5}";

        public const string REST_FIND_ODG_NON_GESTITI = REST_API_ODGS_URL + "/" + "non-gestiti-quasato?codiceServizio={0}";
        public const string REST_SAVE_RIMANDA_ODG = REST_API_ODGS_URL + "/" + "rimanda-odg-quasato?odg={0}";

        public const string REST_FIND_DOCUMENTI_BY_ID_DIPENDENTE = REST_API_DOCUMENTI_URL + "/" + "findDocumentiByIdDipendente?idDipendente={0}&pageNumber={1}&numElementForPage={2}";
        public const string REST_FIND_BUSTE_PAGA_BY_ID_DIPENDENTE = REST_API_DOCUMENTI_URL + "/" + "findBustePaga?idDipendente={0}&dataMin={1}&dataMax={2}&pageNumber={3}&numElementForPage={4}";
        public const string REST_FIND_DOCUMENTIO_BY_ID_PUBBLICAZIONE = REST_API_DOCUMENTI_URL + "/" + "findDocumentoByIdPubblicazione?idPubblicazione={0}&tipoDocumento={1}";
        public const string REST_FIND_DOCUMENTO_DIPENDENTE_BY_ID = REST_API_DOCUMENTI_URL + "/" + "findDocumentoDipendenteById?idDocumento={0}";

        /// <summary>
        /// Paging here uses the names page and size, not pageNumber and numElementForPage as in the
        /// documenti templates.
        /// </summary>
        public const string REST_FIND_ASSENZE_BY_ID_DIPENDENTE = REST_API_ASSENZE_URL + "/" + "findRiepilogoAssenze?idDipendente={0}&flOpened={1}&page={2}&size={3}";
        public const string REST_FIND_TIPI_ASSENZE_BY_ID_DIPENDENTE = REST_API_ASSENZE_URL + "/" + "findTipiAssenza";
        public const string REST_SAVE_RICHIESTA_ASSENZA = REST_API_ASSENZE_URL + "/" + "saveRichiestaAssenza";
        public const string REST_ANNULLA_NUOVA_RICHIESTA_ASSENZA = REST_API_ASSENZE_URL + "/" + "annullaNuovaRichiestaAssenza";

        public const string REST_FIND_CONF_SCADENZE = REST_API_SCADENZE_URL + "/" + "findConfigurazioneScadenzeByIdDipendente?idDipendente={0}";
        public const string REST_FIND_SCADENZE = REST_API_SCADENZE_URL + "/" + "findScadenze?idDipendente={0}&tipoScadenza={1}";
        public const string REST_SAVE_VISUALIZZA_SCADENZE = REST_API_SCADENZE_URL + "/" + "saveScadenzeVisualizzate";

        public const string REST_SAVE_TIMBRATURA = REST_API_CONTROLLER_TIMBRATURE + "/" + "saveOpBadge";

        public const string REST_VERIFICA_ESISTENZA_CODICE_SERVIZIO = REST_API_CONTROLLER_TIMBRATURE + "/" + "search-codice-servizio?codiceServizio={0}";

        public const string REST_SAVE_TIMBRATURA_ENTRATA_QUASATO = REST_API_CONTROLLER_TIMBRATURE + "/" + "saveOpQuasatoEntrata";
        public const string REST_SAVE_TIMBRATURA_USCITA_QUASATO = REST_API_CONTROLLER_TIMBRATURE + "/" + "saveOpQuasatoUscita";

        public const string REST_RIEPILOGO_TIMBRATURE = REST_API_CONTROLLER_TIMBRATURE + "/" + "riepilogo-timbrature";

        public const string REST_SAVE_ATTIVITA_EXTRA = REST_API_ATTIVITA_URL + "/" + "saveAttivitaExtra";
        public const string REST_FIND_ATTIVTIA_BY_ODG = REST_API_ATTIVITA_URL + "/" + "findAttivitaByIdOdg?idOdg={0}";
        public const string REST_FIND_ALL_ATTIVTIA = REST_API_ATTIVITA_URL + "/" + "findAll";

        public const string REST_SAVE_REGISTER_NOTIFICHE_PUSH = REST_API_NOTIFICHE_URL + "/" + "saveRegisterNotifichePush?idUtente={0}&tokenDevice={1}&serialDevice={2}";

        public const string REST_FIND_CONFIGURATION_SETTINGS = REST_API_PROFILAZIONE_URL + "/" + "configurationSettings?idDipendente={0}";

        public const string REST_SAVE_TIMRATURE_DIPENDENTE = REST_API_OPERATIVO_URL + "/" + "save-list";
        //PARAMETRI REST
        public const string TYPE_REST_CONNECTION_PUT = "PUT";
        public const string TYPE_REST_CONNECTION_POST = "POST";
        public const string TYPE_REST_CONNECTION_DELETE = "DELETE";
        /// <summary>
        /// Unlike the three values above, SYNC is not a standard HTTP method name.
        /// </summary>
        public const string TYPE_REST_CONNECTION_SYNC = "SYNC";

        //IMPOSTAZIONI CONDUIT
        public const string REST_ATTIVAZIONE_APP = CONDUIT.HTTP.ADDRESS_INFORMAZIONI_PORTALE;

        /// <summary>
        /// REST_ATTIVAZIONE_APP, just above, aliases HTTP.ADDRESS_INFORMAZIONI_PORTALE and is
        /// therefore fixed at compile time.
        /// </summary>
        public static class CONDUIT
        {
            public const string HOST = "conduit.example";
            public static string ADDRESS => (System.Environment.GetEnvironmentVariable("DIPENDENTE_CONDUIT") ?? HTTP.PROTOCOL_HOST_PORT).TrimEnd('/');

            public static class HTTP
            {
                public const string PORT = "8445";
                public const string HOST_PORT = HOST + ":" + PORT;
                public const string PROTOCOL_HOST_PORT = "https://" + HOST_PORT;
                /// <summary>
                /// This is an absolute template whose {0} is the activation key. Being const, it
                /// keeps the compiled host and port even when DIPENDENTE_CONDUIT points elsewhere.
                /// </summary>
                public const string ADDRESS_INFORMAZIONI_PORTALE = PROTOCOL_HOST_PORT + "/" + "Conduit/endpoints?chiaveAttivazione={0}";
            }
        }
    }
}
