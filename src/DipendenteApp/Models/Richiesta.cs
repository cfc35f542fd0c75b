/*
 * Maps a generic request from JSON: number, type, requester, closed flag, nested condition,
 * order-date range as strings, deadline data, and audit ids. Unlike most models here it does not
 * derive from BaseModel and declares its own Id mapped to "id".
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class Richiesta
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("numero")]
        public string Numero { get; set; }

        [JsonProperty("tipoRichiesta")]
        public TipoRichiesta TipoRichiesta { get; set; }

        [JsonProperty("idDipendenteRichiedente")]
        public string IdDipendenteRichiedente { get; set; }

        [JsonProperty("flChiuso")]
        public Boolean FlChiuso { get; set; }

        /// <summary>
        /// A whole CondizioneRichiesta object, so its Codice can be compared with the static codes
        /// declared on that class.
        /// </summary>
        [JsonProperty("condizione")]
        public CondizioneRichiesta Condizione { get; set; }

        /// <summary>
        /// The date range comes as preformatted strings, so no converter or date parsing is
        /// involved.
        /// </summary>
        [JsonProperty("dtInizioOdgString")]
        public String DtInizioOdgString { get; set; }

        [JsonProperty("dtFineOdgString")]
        public String DtFineOdgString { get; set; }

        /// <summary>
        /// Boolean fields default to false when their keys are missing.
        /// </summary>
        [JsonProperty("flPreavviso")]
        public bool FlPreavviso { get; set; }

        [JsonProperty("descrizioneScadenza")]
        public String DescrizioneScadenza { get; set; }

        /// <summary>
        /// Audit fields are plain string ids with no date attached in this class.
        /// </summary>
        [JsonProperty("idUtenteInserimento")]
        public String IdUtenteInserimento { get; set; }

        [JsonProperty("idUtenteModifica")]
        public String IdUtenteModifica { get; set; }

        [JsonProperty("idNodoAssociato")]
        public String IdNodoAssociato { get; set; }
    }
}
