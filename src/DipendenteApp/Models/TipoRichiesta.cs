/*
 * Maps a request type with its own Id (not inherited from BaseModel), an int Codice and a
 * description. The nested CODICE class lists Codice values 1 to 5.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class TipoRichiesta
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("codice")]
        public int Codice { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

        /// <summary>
        /// These are static fields, not const, so they cannot be used as switch case labels.
        /// </summary>
        public class CODICE
        {
            public static int RICHIESTA_ASSENZA = 1;
            public static int RICHIESTA_CAMBIO_TURNO = 2;
            public static int RICHIESTA_ODG_PUB = 3;
            public static int NOTIFICA_SCADENZA = 4;
            public static int NOTIFICA_BUSTA_PAGA_PUB = 5;
        }
    }
}
