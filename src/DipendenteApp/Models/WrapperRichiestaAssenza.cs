/*
 * Maps a request with its requesting Dipendente, Assenza type, date and hour range, a note and its
 * Step list, and derives ColorDocumento from CodiceCondizione. The color getter runs on every read
 * and compares CodiceCondizione with CondizioneRichiesta constants, so it reflects the current
 * code each time.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class WrapperRichiestaAssenza : BaseModel
    {
        [JsonProperty("idRichiesta")]
        public string IdRichiesta { get; set; }

        [JsonProperty("idRichiestaAssenza")]
        public string IdRichiestaAssenza { get; set; }

        [JsonProperty("numero")]
        public string Numero { get; set; }

        [JsonProperty("codiceTipoRichiesta")]
        public int CodiceTipoRichiesta { get; set; }

        [JsonProperty("flChiuso")]
        public bool FlChiuso { get; set; }

        [JsonProperty("dataInserimento"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataInserimento { get; set; }

        [JsonProperty("richiedente")]
        public Dipendente Richiedente { get; set; }

        [JsonProperty("tipoAssenza")]
        public Assenza TipoAssenza { get; set; }

        /// <summary>
        /// Dates go through MillisecondEpochConverter while HhInizio and HhFine stay strings, so no
        /// combined start or end moment is built here.
        /// </summary>
        [JsonProperty("dataInizio"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataInizio { get; set; }

        [JsonProperty("dataFine"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataFine { get; set; }

        [JsonProperty("hhInizio")]
        public string HhInizio { get; set; }

        [JsonProperty("hhFine")]
        public string HhFine { get; set; }

        [JsonIgnore]
        [JsonProperty("numOre")]
        public int NumOre { get; set; }

        [JsonProperty("nota")]
        public string Nota { get; set; }

        [JsonProperty("steps")]
        public List<Step> Steps { get; set; }

        [JsonProperty("codiceCondizione")]
        public int CodiceCondizione { get; set; }

        /// <summary>
        /// Bound by the key flVisibileAccettazioneAuto rather than by the property name, so
        /// renaming the property keeps the mapping.
        /// </summary>
        [JsonProperty("flVisibileAccettazioneAuto")]
        public bool FlVisibleAssenzaAccettazioneAuto { get; set; }

        Color colorDocumento;
        /// <summary>
        /// Each check is separate, so a later match overrides an earlier one: CREATO or -1 give
        /// Orange, ACCETTO gives Green, and RIFIUTO or either ANNULLATO_ code gives Red. With no
        /// match, the getter returns whatever colorDocumento last held: a value from the setter, a
        /// color from an earlier read, or the field's default. For example, after a read with
        /// ACCETTO, switching to an unmatched code still returns Green.
        /// </summary>
        public Color ColorDocumento
        {
            get
            {
                if (CodiceCondizione == CondizioneRichiesta.CREATO || CodiceCondizione == -1)
                {
                    colorDocumento = Color.Orange;
                }
                if (CodiceCondizione == CondizioneRichiesta.ACCETTO)
                {
                    colorDocumento = Color.Green;
                }
                if (CodiceCondizione == CondizioneRichiesta.RIFIUTO)
                {
                    colorDocumento = Color.Red;
                }

                if (CodiceCondizione == CondizioneRichiesta.ANNULLATO_EASYPLAN)
                {
                    colorDocumento = Color.Red;
                }
                if (CodiceCondizione == CondizioneRichiesta.ANNULLATO_PORTALE)
                {
                    colorDocumento = Color.Red;
                }

                return colorDocumento;
            }
            set
            {
                colorDocumento = value;
            }

        }

    }
}
