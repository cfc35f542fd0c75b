/*
 * Maps one step of a request: a step-type code, a condition code, a message, employee and user
 * ids, a user name and two dates.
 */
using System;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class Step : BaseModel
    {
        [JsonProperty("idRichiesta")]
        public string IdRichiesta { get; set; }

        /// <summary>
        /// WrapperRichiestaCambioTurno.ColorDocumento compares this with the literals 20 to 23,
        /// which equal TipoStepRichiesta's CREAZIONE_CAMBIO_TURNO through SCAMBIO_SERVIZI
        /// constants.
        /// </summary>
        [JsonProperty("codiceTipoStepRichiesta")]
        public int CodiceTipoStepRichiesta { get; set; }

        [JsonProperty("codiceCondizione")]
        public int CodiceCondizione { get; set; }

        [JsonProperty("messaggio")]
        public string Messaggio { get; set; }

        /// <summary>
        /// The JSON key is spelled idDIpendente. Json.NET writes it that way, and on reading it
        /// falls back to a case-insensitive name match.
        /// </summary>
        [JsonProperty("idDIpendente")]
        public string IdDipendente { get; set; }

        [JsonProperty("idUtenteTelvemex")]
        public string IdUtenteTelvemex { get; set; }

        [JsonProperty("nomeUtente")]
        public string NomeUtente { get; set; }

        /// <summary>
        /// Orders the steps when WrapperRichiestaCambioTurno picks the last one; a null date sorts
        /// before every real date.
        /// </summary>
        [JsonProperty("dataInserimento"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataInserimento { get; set; }

        [JsonProperty("dataModifica"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataModifica { get; set; }
    }
}
