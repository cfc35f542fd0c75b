/*
 * Maps a payroll month as a string code and description; DocumentoPersonale shows the description
 * in its label.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class Mensilita : BaseModel
    {
        [JsonProperty("codice")]
        public string Codice { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }
    }
}
