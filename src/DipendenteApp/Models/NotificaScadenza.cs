/*
 * Maps a deadline notice for an employee, with due and advance-warning dates converted by
 * MillisecondEpochConverter, plus display fields that no code here fills.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class NotificaScadenza : BaseModel
    {
        [JsonProperty("codice")]
        public string Codice { get; set; }

        [JsonProperty("tipoScadenza")]
        public string TipoScadenza { get; set; }

        [JsonProperty("idDipendente")]
        public string IdDipendente { get; set; }

        /// <summary>
        /// Both deadline dates are nullable, so an absent value stays null.
        /// </summary>
        [JsonProperty("dtScadenza")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DtScadenza { get; set; }

        [JsonProperty("flVisualizzata")]
        public bool FlVisualizzata { get; set; }

        [JsonProperty("dtPreavviso")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DtPreavviso { get; set; }

        [JsonProperty("flPreavviso")]
        public bool FlPreavviso { get; set; }

        /// <summary>
        /// Icon and ColorMenu carry no JsonProperty attribute and are not computed here, so they
        /// stay empty until some caller assigns them.
        /// </summary>
        public string Icon { get; set; }

        public Color ColorMenu { get; set; }

    }
}
