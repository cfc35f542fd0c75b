/*
 * Maps an authorization notice from JSON: its state and type, a note, visibility and completion
 * flags, the requesting and requested employees, the associated node, and two timestamps. Both
 * dates go through MillisecondEpochConverter and stay null when missing.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class NotificaAutorizzativa : BaseModel
    {    
        [JsonProperty("statoNotifica")]
        public StatoNotificaAutorizzativa StatoNotifica { get; set; }

        [JsonProperty("tipoNotifica")]
        public TipoNotificaAutorizzativa TipoNotifica { get; set; }

        [JsonProperty("nota")]
        public string Nota { get; set; }

		[JsonProperty("flVisibileEpw")]
		public bool FlVisibileEpw { get; set; }

        /// <summary>
        /// Each side is a full nested Dipendente, so computed members such as NomeCognome and
        /// GetAge work on them directly.
        /// </summary>
        [JsonProperty("dipendenteRichiedente")]
        public Dipendente DipendenteRichiedente {get; set;}

        [JsonProperty("dipendenteRichiesto")]
        public Dipendente DipendenteRichiesto { get; set; }

        [JsonProperty("idNodoAssociato")]
        public string IdNodoAssociato { get; set; }

        /// <summary>
        /// Nullable so a notice without a timestamp keeps null instead of a default date.
        /// </summary>
        [JsonProperty("dataInserimento")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataInserimento { get; set; }

        [JsonProperty("dataModificaStato")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataModificaStato { get; set; }

        /// <summary>
        /// Default false when the JSON omits the key.
        /// </summary>
        [JsonProperty("flCompletata")]
        public bool FlCompletata { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

    }
}
