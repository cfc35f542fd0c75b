/*
 * Maps one detail line of a shift-change request: a nested OrdineDelGiorno, a confirmation flag,
 * and segment and employee ids.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class DettaglioRichiestaCambioTurno : BaseModel
    {
        /// <summary>
        /// The whole OrdineDelGiorno object is nested under this key, not just an id.
        /// </summary>
        [JsonProperty("ordineDelGiorno")]
        public OrdineDelGiorno OrdineDelGiorno { get; set; }

        [JsonProperty("flConfermato")]
        public bool FlConfermato { get; set; }

        [JsonProperty("idSegmento")]
        public string IdSegmento { get; set; }

        [JsonProperty("idDipendente")]
        public string IdDipendente { get; set; }
    }
}
