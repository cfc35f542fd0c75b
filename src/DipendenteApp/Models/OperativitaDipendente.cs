/*
 * Holds one day of an employee's schedule: the date, rotation description, day number, and planned
 * and actual shift. Internal to its assembly.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    class OperativitaDipendente : BaseModel
    {
        /// <summary>
        /// No converter on this date, so Newtonsoft's default date handling applies.
        /// </summary>
        [JsonProperty("data")]
        public DateTime? Data { get; set; }

        [JsonProperty("descrizioneTurnazione")]
        public string DescrizioneTurnazione { get; set; }

        /// <summary>
        /// A plain int that defaults to 0 when the key is missing.
        /// </summary>
        [JsonProperty("giorno")]
        public int Giorno { get; set; }

        [JsonProperty("turnoTeorico")]
        public string TurnoTeorico { get; set; }

        [JsonProperty("turnoEffettivo")]
        public string TurnoEffettivo { get; set; }

    }
}
