/*
 * Holds a note for a shift change with both parties' daily order dates, all as plain strings.
 */
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class NotaCambioTurno
    {
        [JsonProperty("nota")]
        public string Nota { get; set; }

        /// <summary>
        /// Dates are strings, so their format is whatever the JSON source provides.
        /// </summary>
        [JsonProperty("dtOdgRichiedente")]
        public string DtOdgRichiedente { get; set; }

        [JsonProperty("dtOdgSostituto")]
        public string DtOdgSostituto { get; set; }
    }
}
