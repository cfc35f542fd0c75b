/*
 * Carries the fields of one daily order entry as JSON, with the times and text kept as plain
 * strings.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class FilterOdgMobile : BaseModel
    {
        /// <summary>
        /// Start and end times are strings, so no time parsing or validation happens in this model.
        /// </summary>
        [JsonProperty("hhInizio")]
        public string HhInizio { get; set; }

        [JsonProperty("hhFine")]
        public string HhFine { get; set; }

        [JsonProperty("riga")]
        public string Riga { get; set; }

        /// <summary>
        /// A raw 64-bit number with no converter, unlike the DateTime fields elsewhere, so callers
        /// must supply the numeric form themselves.
        /// </summary>
        [JsonProperty("dtOrdineGiorno")]
        public Int64 DtOrdineGiorno { get; set; }

        [JsonProperty("nota")]
        public string Nota { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

        [JsonProperty("idServizio")]
        public string IdServizio { get; set; }

        [JsonProperty("idDipendente")]
        public string IdDipendente { get; set; }
    }
}
