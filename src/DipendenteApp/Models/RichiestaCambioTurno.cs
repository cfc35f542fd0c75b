/*
 * Maps a RichiestaCambioTurno record and its detail rows from and to JSON. The record holds the
 * requesting and substitute employee ids with their dates, a note, audit fields and a set of
 * RichiestaCambioTurnoDett rows. Each row points back through IdRichiestaCambioTurno and carries a
 * confirmation flag.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class RichiestaCambioTurno : BaseModel
    {
        [JsonProperty("idRichiesta")]
        public string IdRichiesta { get; set; }

        [JsonProperty("idDipendenteRichiedente")]
        public string IdDipendenteRichiedente { get; set; }

        /// <summary>
        /// All four date fields go through MillisecondEpochConverter and are nullable, so a record
        /// can lack any of them.
        /// </summary>
        [JsonProperty("dataRichiedente"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataRichiedente { get; set; }

        [JsonProperty("idDipendenteSostituto")]
        public string IdDipendenteSostituto { get; set; }

        [JsonProperty("dataSostituto"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataSostituto { get; set; }

        [JsonProperty("nota")]
        public string Nota { get; set; }

        /// <summary>
        /// Because this is a HashSet, rows that the element type's Equals and GetHashCode treat as
        /// equal are kept only once, and iteration order is not defined.
        /// </summary>
        [JsonProperty("dettagli")]
        public HashSet<RichiestaCambioTurnoDett> Dettagli { get; set; }

        [JsonProperty("dataInserimento"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataInserimento { get; set; }

        [JsonProperty("dataModifica"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataModifica { get; set; }

        [JsonProperty("idUtenteInserimento")]
        public string IdUtenteInserimento { get; set; }

        [JsonProperty("idUtenteModifica")]
        public string IdUtenteModifica { get; set; }

        [JsonProperty("idNodoAssociato")]
        public string IdNodoAssociato { get; set; }
    }

    public class RichiestaCambioTurnoDett : BaseModel
    {
        [JsonProperty("idRichiestaCambioTurno")]
        public string IdRichiestaCambioTurno { get; set; }

        [JsonProperty("idOrdineGiorno")]
        public string IdOrdineGiorno { get; set; }

        /// <summary>
        /// A missing flConfermato key leaves the default false.
        /// </summary>
        [JsonProperty("flConfermato")]
        public bool FlConfermato { get; set; }

        [JsonProperty("idDipendente")]
        public string IdDipendente { get; set; }
    }
}
