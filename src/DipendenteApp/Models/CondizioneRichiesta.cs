/*
 * Maps a request condition from JSON as a numeric code plus description, and defines eight named
 * static codes.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class CondizioneRichiesta : BaseModel
    {
        [JsonProperty("codice")]
        public int Codice { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

        /// <summary>
        /// These are plain mutable static fields rather than const, so they are read at run time;
        /// the values run 0 to 7 in declaration order.
        /// </summary>
        public static int CREATO = 0;
        public static int ACCETTO = 1;
        public static int RIFIUTO = 2;
        public static int NOTIFICATO = 3;
        public static int SCAMBIO_AUTOMATICO = 4;
        public static int SCAMBIO_MANUALE = 5;
        public static int ANNULLATO_EASYPLAN = 6;
        public static int ANNULLATO_PORTALE = 7;
    }
}
