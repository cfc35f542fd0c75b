/*
 * Maps one dated entry: a nullable date read through MillisecondEpochConverter, a
 * DescrizioneTurnazione text, an int Giorno, and the TurnoTeorico and TurnoEffettivo texts side by
 * side.
 */
using System;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class Turno : BaseModel
    {
        [JsonProperty("data"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? Data { get; set; }

        [JsonProperty("descrizioneTurnazione")]
        public string DescrizioneTurnazione { get; set; }

        [JsonProperty("giorno")]
        public int Giorno { get; set; }

        [JsonProperty("turnoTeorico")]
        public string TurnoTeorico { get; set; }

        [JsonProperty("turnoEffettivo")]
        public string TurnoEffettivo { get; set; }
    }
}
