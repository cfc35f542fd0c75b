/*
 * Reads a user account from JSON: username and names, company, email, routing and schema strings,
 * account flags and a list of SoggettoAssociato. Id and equality come from BaseModel.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.DipendenteApp.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Models
{
    public class User : BaseModel
    {
        #region Proprieties
        /// <summary>
        /// Ignored both ways, so the insert and update dates never come from JSON, while the user
        /// ids and node id beside them are mapped.
        /// </summary>
        [JsonIgnore]
        public DateTime? DataInserimento { get; set; }
        [JsonIgnore]
        public DateTime? DataModifica { get; set; }
        [JsonProperty("idUtenteInserimento")]
        public String IdUtenteInserimento { get; set; }
        [JsonProperty("idUtenteModifica")]
        public String IdUtenteModifica { get; set; }
        [JsonProperty("idNodoAssociato")]
        public String IdNodoAssociato { get; set; }
        [JsonProperty("username")]
        public String Username { get; set; }
        [JsonProperty("nomeProprietario")]
        public String NomeProprietario { get; set; }
        [JsonProperty("cognomeProprietario")]
        public String CognomeProprietario { get; set; }
        [JsonProperty("idSoggetto")]
        public String IdSoggetto { get; set; }
        [JsonProperty("idDipendente")]
        public String IdDipendente { get; set; }
        [JsonProperty("nomeAzienda")]
        public String NomeAzienda { get; set; }
        [JsonProperty("nome")]
        public String Nome { get; set; }
        [JsonProperty("cognome")]
        public String Cognome { get; set; }
        [JsonProperty("email")]
        public String Email { get; set; }
        /// <summary>
        /// NameSchema and RoutingWebService are plain strings that nothing in this class reads.
        /// </summary>
        [JsonProperty("nameSchema")]
        public String NameSchema { get; set; }
        [JsonProperty("routingWebService")]
        public String RoutingWebService { get; set; }
        [JsonProperty("password")]
        public String Password { get; set; }
        [JsonProperty("alfrescoNodoRef")]
        public String AlfrescoNodoRef { get; set; }
        /// <summary>
        /// The time zone offset is kept as raw text, and nothing here parses it.
        /// </summary>
        [JsonProperty("offsetTimeZoneClient")]
        public String OffsetTimeZoneClient { get; set; }
        /// <summary>
        /// Every bool flag is false when its key is missing, AccountNonLocked included.
        /// </summary>
        [JsonProperty("flAttivo")]
        public bool FlAttivo { get; set; }
        [JsonProperty("accountNonLocked")]
        public bool AccountNonLocked { get; set; }
        [JsonProperty("flCessato")]
        public bool FlCessato { get; set; }
        [JsonProperty("flUtenzaGestione")]
        public bool FlUtenzaGestione { get; set; }
        [JsonProperty("flagConfigurazioneProdotto")]
        public bool FlagConfigurazioneProdotto { get; set; }
        [JsonProperty("flUtenteEsterno")]
        public bool FlUtenteEsterno { get; set; }
        /// <summary>
        /// Stays null, not empty, when the key is absent.
        /// </summary>
        [JsonProperty("lstSoggetti")]
        public List<SoggettoAssociato> LstSoggetti { get; set; }
        #endregion
    }
}
