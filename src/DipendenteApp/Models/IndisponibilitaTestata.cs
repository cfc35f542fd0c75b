/*
 * Maps the header of an employee's unavailability settings: validity date, an always-available
 * flag, the associated node, and insert and modify audit fields. The class is internal to its
 * assembly.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    class IndisponibilitaTestata : BaseModel
    {
        /// <summary>
        /// Like the other dates in this class, no converter is applied, so default Newtonsoft date
        /// handling is used.
        /// </summary>
        [JsonProperty("dataValidita")]
        public DateTime? DataValidita { get; set; }

        [JsonProperty("flSempreDisponibile")]
        public bool FlSempreDisponibile { get; set; }

        [JsonProperty("idDipendente")]
        public string IdDipendente { get; set; }

        [JsonProperty("idNodoAssociato")]
        public string IdNodoAssociato { get; set; }

        [JsonProperty("idUtenteModifica")]
        public string IdUtenteModifica { get; set; }

        [JsonProperty("idUtenteInserimento")]
        public string IdUtenteInserimento { get; set; }

        /// <summary>
        /// Typed as string while DataInserimento is a nullable DateTime, so the two timestamps are
        /// read in different ways.
        /// </summary>
        [JsonProperty("dataModifica")]
        public string DataModifica { get; set; }

        [JsonProperty("dataInserimento")]
        public DateTime? DataInserimento { get; set; }

        
    }
}
