/*
 * Internal model of a request user kind: an int Codice, a description, two bool flags, and profile
 * and node type ids. Its static fields list codes 1 to 8.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    class UtenteRichiesta : BaseModel
    {
        [JsonProperty("codice")]
        public int Codice { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

        [JsonProperty("flTelvemexUser")]
        public bool FlTelvemexUser { get; set; }

        /// <summary>
        /// The JSON key is spelled flDIpendente; a missing key leaves false.
        /// </summary>
        [JsonProperty("flDIpendente")]
        public bool FlDipendente { get; set; }

        [JsonProperty("idTipoProfilo")]
        public string IdTipoProfilo { get; set; }

        [JsonProperty("idTipoNodo")]
        public string IdTipoNodo { get; set; }

		public static int DIPENDENTE = 1;
		public static int DIPENDENTE_RICHIEDENTE = 2;
		public static int DIPENDENTE_SOSTITUTO = 3;
		public static int OPERATIVO_SEGMENTO = 4;
		public static int OPERATIVO_UNITA_LOCALE = 5;
		public static int OPERATIVO_AZIENDA = 6;
		public static int COMMERCIALE_AZIENDA = 7;
		public static int COMMERCIALE_GRUPPO = 8;
    }
}
