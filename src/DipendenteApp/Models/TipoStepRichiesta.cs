/*
 * Internal model of a step type with an int Codice, a request-type id and a nested
 * UtenteRichiesta. Its static codes fall in two ranges, 10 to 13 and 20 to 25.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    class TipoStepRichiesta : BaseModel
    {
        [JsonProperty("codice")]
        public int Codice { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

        [JsonProperty("idTipoRichiesta")]
        public string IdTipoRichiesta { get; set; }

        [JsonProperty("utenteRichiesta")]
        public UtenteRichiesta UtenteRichiesta { get; set; }

		public static int CREAZIONE = 10;
		public static int ACCETTAZIONE_AZIENDA = 11;
		public static int SALVATAGGIO_ASSENZA = 12;
		public static int NOTIFICA_DIPENDENTE = 13;

		/// <summary>
		/// WrapperRichiestaCambioTurno.ColorDocumento switches on the literals 20 to 23 rather than
		/// on these fields, so renumbering them here leaves that switch unchanged.
		/// </summary>
		public static int CREAZIONE_CAMBIO_TURNO = 20;
		public static int ACCETTAZIONE_DIPENDENTE_SOSTITUTO = 21;
		public static int AUTORIZZAZIONE_OPERATIVO_SEGMENTO = 22;
		public static int SCAMBIO_SERVIZI = 23;
		public static int NOTIFICA_DIPENDENTE_RICHIEDENTE = 24;
		public static int NOTIFICA_DIPENDENTE_SOSTITUTO = 25;
        
    }
}
