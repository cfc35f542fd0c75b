using System;
using SQLite;
using Newtonsoft.Json;
using DipendenteAppCross.Core.Converters;

namespace DipendenteAppCross.Core.Models
{
    /// <summary>
    /// Stored in SQLite keyed by the string Id and also sent as JSON. SQLite-net does not generate
    /// a string key, so Id must be set before insert, and a duplicate Id makes the insert fail.
    /// Dates use Json.NET's default format, not epoch milliseconds.
    /// </summary>
    public class LogApp
    {
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("id")]
        public String Id { set; get; }

        /// <summary>
        /// Gets or sets the UtenteDispositivo.
        /// </summary>
        [JsonProperty("utenteDispositivo")]
        public String UtenteDispositivo { get; set; }

        /// <summary>
        /// Gets or sets the DataOperazione.
        /// </summary>
        [JsonProperty("dataOperazione")]
        public DateTime? DataOperazione { set; get; }

        /// <summary>
        /// Gets or sets the DataRichiesta.
        /// </summary>
        [JsonProperty("dataRichiesta")]
        public DateTime? DataRichiesta { set; get; }

        /// <summary>
        /// Gets or sets the CodiceDispositivo.
        /// </summary>
        [JsonProperty("codiceDispositivo")]
        public String CodiceDispositivo { get; set; }

        /// <summary>
        /// Gets or sets the TipoApp.
        /// </summary>
        [JsonProperty("tipoApp")]
        public String TipoApp { get; set; }

        /// <summary>
        /// Gets or sets the TipoOperazione.
        /// </summary>
        [JsonProperty("tipoOperazione")]
        public String TipoOperazione { get; set; }
    }
}
