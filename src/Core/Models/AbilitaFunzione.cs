/*
 * Reads one record from JSON: an id, a nested ConfTipoAbilitazione, a TipoApp string and the
 * FlAbilitato flag, plus the audit fields inherited from SystemInformation.
 */
using Newtonsoft.Json;
using DipendenteAppCross.Core.Converters;
namespace DipendenteAppCross.Core.Models
{
    public class AbilitaFunzione : SystemInformation
    {
        [JsonProperty("id")]
        public string Id;
        [JsonProperty("tipoAbilitazione")]
        public ConfTipoAbilitazione TipoAbilitazione { get; set; }

        [JsonProperty("tipoApp")]
        public string TipoApp { get; set; }

        [JsonProperty("flAbilitato")]
        public bool FlAbilitato { get; set; }
    }
}
