/*
 * Describes a search over time-clock records by date range, badge number and employee id, with
 * dates written through MillisecondEpochConverter.
 */
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class FilterTimbratura
    {
        /// <summary>
        /// Non-nullable, so an unset bound still serializes as DateTime's default value instead of
        /// being left out.
        /// </summary>
        [JsonProperty("dataMin"), JsonConverter(typeof(Core.Converters.MillisecondEpochConverter))]
        public DateTime dataMin { get; set; }

        [JsonProperty("dataMax"), JsonConverter(typeof(Core.Converters.MillisecondEpochConverter))]
        public DateTime dataMax { get; set; }

        /// <summary>
        /// Property names are lowercase here and match their JSON keys.
        /// </summary>
        [JsonProperty("numBadge")]
        public string numBadge { get; set; }

        [JsonProperty("idDipendente")]
        public string idDipendente { get; set; }

    }
}
