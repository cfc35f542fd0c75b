/*
 * Internal model of one request step that embeds whole TipoStepRichiesta, CondizioneRichiesta and
 * Dipendente objects, whereas Step and WrapperRichiestaStep hold only int codes and ids.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    class RichiestaStep : BaseModel
    {
        [JsonProperty("idRichiesta")]
        public string IdRichiesta { get; set; }

        [JsonProperty("tipoStepRichiesta")]
        public TipoStepRichiesta TipoStepRichiesta { get; set; }

        [JsonProperty("condizione")]
        public CondizioneRichiesta Condizione { get; set; }

        [JsonProperty("dipendente")]
        public Dipendente dipendente { get; set; }

    }
}
