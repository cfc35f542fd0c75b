/*
 * Audit fields shared by subclasses such as AbilitaFunzione: insert and update dates through
 * MillisecondEpochConverter, two user ids and a node id. Nullable dates stay null when their key
 * is absent.
 */
using System;
using Newtonsoft.Json;
using DipendenteAppCross.Core.Converters;
namespace DipendenteAppCross.Core.Models
{
    public class SystemInformation
    {
        [JsonProperty("dataInserimento")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataInserimento { get; set; }

        [JsonProperty("dataModifica")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataModifica { get; set; }

        [JsonProperty("idUtenteInserimento")]
        public String IdUtenteInserimento { get; set; }

        [JsonProperty("idUtenteModifica")]
        public String IdUtenteModifica { get; set; }

        [JsonProperty("idNodoAssociato")]
        public String IdNodoAssociato { get; set; }
    }
}
