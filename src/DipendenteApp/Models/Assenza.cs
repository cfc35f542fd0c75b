/*
 * Holds one absence type read from JSON: a description text and a boolean flag serialized as
 * flOre.
 */
using Newtonsoft.Json;
using DipendenteAppCross.Core.Models;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class Assenza : BaseModel
    {
        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

        [JsonProperty("flOre")]
        public bool FlOre { get; set; }
    }
}
