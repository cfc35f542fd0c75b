/*
 * Bundles a shift-change request, its step, a condition code and the two employees involved into
 * one JSON object.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    /// <summary>
    /// No access modifier, so the class is internal to its assembly.
    /// </summary>
    class FilterGestioneRichiesta : BaseModel
    {
        [JsonProperty("richiesta")]
        public RichiestaCambioTurno Richiesta { get; set; }

        [JsonProperty("richiestaStep")]
        public RichiestaStep RichiestaStep { get; set; }

        /// <summary>
        /// A bare int code, unlike Richiesta, which nests a whole CondizioneRichiesta object.
        /// </summary>
        [JsonProperty("codiceCondizioneRichiesta")]
        public int CodiceCondizioneRichiesta { get; set; }

        [JsonProperty("dipendente")]
        public Dipendente Dipendente { get; set; }

        [JsonProperty("sostituto")]
        public Dipendente Sostituto { get; set; }
    }
}
