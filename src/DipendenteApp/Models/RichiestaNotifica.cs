/*
 * Carries a notification entry from JSON. It declares its own Id because it does not derive from
 * BaseModel, and its three dates stay strings that are not parsed here.
 */
using Newtonsoft.Json;
namespace DipendenteAppCross.DipendenteApp.Models
{
    public class RichiestaNotifica
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("numero")]
        public string Numero { get; set; }

        /// <summary>
        /// An int, like TipoRichiesta.Codice and the TipoRichiesta.CODICE values.
        /// </summary>
        [JsonProperty("codiceTipoRichiesta")]
        public int CodiceTipoRichiesta { get; set; }

        [JsonProperty("dtInizioOdgString")]
        public string DtInizioOdgString { get; set; }

        [JsonProperty("dtFineOdgString")]
        public string DtFineOdgString { get; set; }

        [JsonProperty("dtPagheOdgString")]
        public string DtPagheOdgString { get; set; }

    }
}
