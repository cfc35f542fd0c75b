/*
 * Maps an absence request from JSON: request and requester ids, absence type id, a nullable date
 * range converted by MillisecondEpochConverter, start and end hours as strings, an hour count and
 * a note.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class RichiestaAssenza : BaseModel
    {
        [JsonProperty("idRichiesta")]
        public string IdRichiesta { get; set; }

        [JsonProperty("idDipendenteRichiedente")]
        public string IdDipendenteRichiedente { get; set; }

        [JsonProperty("idTipoAssenza")]
        public string IdTipoAssenza { get; set; }

        /// <summary>
        /// Nullable dates stay null when missing instead of falling back to a default value.
        /// </summary>
        [JsonProperty("dataInizio")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataInizio { get; set; }

        [JsonProperty("dataFine")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataFine { get; set; }

        /// <summary>
        /// Hours stay strings, so any time format checks happen outside this model.
        /// </summary>
        [JsonProperty("hhInizio")]
        public string HhInizio { get; set; }

        [JsonProperty("hhFine")]
        public string HhFine { get; set; }

        /// <summary>
        /// Non-nullable int, so a missing value reads as 0.
        /// </summary>
        [JsonProperty("numOre")]
        public int NumOre { get; set; }

        [JsonProperty("nota")]
        public string Nota { get; set; }

    }
}
