/*
 * Maps one recorded badge punch: badge number, alias, time text, date, and the Odg description and
 * hours as strings. tipoBedgiatura turns the isEntrata flag into a label.
 */
using System;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Quasato.Models;
using DipendenteAppCross.Quasato.ViewModels;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class TimbraturaRegistrata
    {
        [JsonProperty("numBadge")]
        public string numBadge { get; set; }

        [JsonProperty("aliasDip")]
        public string aliasDip { get; set; }

        [JsonProperty("orario")]
        public string orario { get; set; }

        /// <summary>
        /// Unlike most dates in these models, this one is not nullable, so an absent key leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("dataTimbratura"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime dataTimbratura { get; set; }

        [JsonProperty("descrizioneOdg")]
        public string descrizioneOdg { get; set; }

        [JsonProperty("hhInizioOdg")]
        public string hhInizioOdg { get; set; }

        [JsonProperty("hhFineOdg")]
        public string hhFineOdg { get; set; }

        [JsonProperty("giustificativoBadge")]
        public string giustificativoBadge { get; set; }

        [JsonProperty("isEntrata")]
        public bool isEntrata { get; set; }

        /// <summary>
        /// Getter only, so Json.NET writes it under its member name but never reads it. true gives
        /// "ENTRATA - " and false gives "USCITA - ", and both end in a dash separator.
        /// </summary>
        public string tipoBedgiatura
        {
            get
            {
                if (isEntrata)
                {
                    return "ENTRATA - ";
                }
                return "USCITA - ";
            }
        }
    }
}
