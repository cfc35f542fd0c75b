/*
 * Maps the JSON keys id, codice and descrizione. AbilitaFunzione holds one of these as
 * TipoAbilitazione.
 */
using System;
using Newtonsoft.Json;
using DipendenteAppCross.Core.Converters;
namespace DipendenteAppCross.Core.Models
{
    public class ConfTipoAbilitazione
    {
        [JsonProperty("id")]
        public String Id { get; set; }

        [JsonProperty("codice")]
        public String Codice { get; set; }

        [JsonProperty("descrizione")]
        public String Descrizione { get; set; }

    }
}
