/*
 * Carries an employee id and credentials for JSON, plus one date kept only in memory.
 */
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class DatiDipendente
    {
        [JsonProperty("idDip")]
        public string IdDip { get; set; }

        /// <summary>
        /// JsonIgnore keeps Data out of the payload, so only IdDip, User and Password are written
        /// or read.
        /// </summary>
        [JsonIgnore]
        public DateTime? Data { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
