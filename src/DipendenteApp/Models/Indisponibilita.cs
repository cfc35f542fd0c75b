/*
 * Holds an employee's unavailability for one date and shift code; internal to its assembly.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    class Indisponibilita : BaseModel
    {
        [JsonProperty("idDipendente")]
        public string IdDipendente { get; set; }

        /// <summary>
        /// No converter here, so this date uses Newtonsoft's default date handling rather than
        /// MillisecondEpochConverter.
        /// </summary>
        [JsonProperty("data")]
        public DateTime? Data { get; set; }

        [JsonProperty("codiceTurno")]
        public string CodiceTurno { get; set; }
    }
}
