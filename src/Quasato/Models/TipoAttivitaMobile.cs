/*
 * Holds a code and a description that Json.NET reads from and writes to the fields codice and
 * descrizione.
 */
using System;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.Quasato.Models
{
    public class TipoAttivitaMobile : BaseModel
    {
        [JsonProperty("codice")]
        public String Codice { get; set; }
        [JsonProperty("descrizione")]
        public String Descrizione { get; set; }
    }
}
