/*
 * One TimbraturaDipendente record, exchanged as JSON and stored in SQLite keyed by Id.
 * SynchronitationService reads the stored list through DbHelper.SelectTimbrature and passes it to
 * RestService.SaveTimbratureDipendente. Besides time and badge, it carries coordinates, device and
 * service codes, and linked OrdineDelGiorno data as text.
 */
using System;
using SQLite;
using Newtonsoft.Json;
using Xamarin.Forms;
namespace DipendenteAppCross.Core.Models
{
    public class TimbraturaDipendente
    {
        /// <summary>
        /// PrimaryKey is the sqlite-net attribute, so Id must be unique among stored rows.
        /// </summary>
        [JsonProperty("id")]
        [PrimaryKey]
        public String Id { get; set; }
        [JsonProperty("numBadge")]
        public String NumBadge{ get; set; }
        /// <summary>
        /// It is not nullable and has no converter, so Newtonsoft parses it as a normal date. A
        /// missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("orarioTimbratura")]
        public DateTime OrarioTimbratura { get; set; }
        [JsonProperty("causaleTimbratura")]
        public String CausaleTimbratura { get; set; }
        [JsonProperty("flagEntrata")]
        public Boolean FlagEntrata { get; set; }
        /// <summary>
        /// Coordinates are kept as strings, not numbers.
        /// </summary>
        [JsonProperty("latitudine")]
        public String Latitudine { get; set; }
        [JsonProperty("longitudine")]
        public String Longitudine { get; set; }
        [JsonProperty("codLettoreBadge")]
        public String CodLettoreBadge { get; set; }
        [JsonProperty("tipoTimbratura")]
        public String TipoTimbratura { get; set; }
        [JsonProperty("numServizio")]
        public String NumServizio { get; set; }
        [JsonProperty("idDipendente")]
        public String IdDipendente { get; set; }
        [JsonProperty("codiceImei")]
        public String CodiceImei { get; set; }
        /// <summary>
        /// Unlike OrarioTimbratura, DtInserimento is plain text, so no date parsing applies.
        /// </summary>
        [JsonProperty("dtInserimento")]
        public String DtInserimento { get; set; }
        [JsonProperty("idOdgAssociato")]
        public String IdOdgAssociato { get; set; }
        [JsonProperty("notaOdg")]
        public String NotaOdg { get; set; }
        /// <summary>
        /// Activities and the extra OrdineDelGiorno travel as strings, not as nested objects.
        /// </summary>
        [JsonProperty("lstAttivitaDaSalvare")]
        public String LstAttivitaDaSalvare { get; set; }
        [JsonProperty("jsonOdgExtraCreato")]
        public String JsonOdgExtraCreato { get; set; }
        [JsonProperty("mailDestinazioneRapporto")]
        public String MailDestinazioneRapporto { get; set; }
        [JsonProperty("utenteDispositivo")]
        public String UtenteDispositivo { get; set; }
        [JsonProperty("notaTimbratura")]
        public String NotaTimbratura { get; set; }
    }
}
