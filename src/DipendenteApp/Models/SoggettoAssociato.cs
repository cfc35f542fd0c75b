/*
 * Maps a JSON record that links user, employee and IdSoggetto ids with a company name, an active
 * flag, a password and a badge number. NomeAziendaAttiva derives a display label from two of
 * these.
 */
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Quasato.ViewModels;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class SoggettoAssociato : BaseModel
    {
        [JsonProperty("idUtente")]
        public string IdUtente { get; set; }

        [JsonProperty("idDipendente")]
        public string IdDipendente { get; set; }

        [JsonProperty("idSoggetto")]
        public string IdSoggetto { get; set; }

        [JsonProperty("nomeAzienda")]
        public string NomeAzienda { get; set; }

        [JsonProperty("flAttivo")]
        public bool FlAttivo { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("numBadge")]
        public string NumBadge { get; set; }


		/// <summary>
		/// Not serialized. A null NomeAzienda concatenates as empty, so FlAttivo false gives " (Non
		/// attivo)", while "X" with true gives "X (Attivo)".
		/// </summary>
		[JsonIgnore]
        public string NomeAziendaAttiva
        {
            get
            {
                var conferma = FlAttivo ? "(Attivo)" : "(Non attivo)";
                return NomeAzienda + " " + conferma;
            }
        }
    }
}
