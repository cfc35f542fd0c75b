/*
 * Maps a request between a requesting and a substitute Dipendente, with their dates, details and
 * Step list, and derives ColorDocumento. For a negative CodiceCondizione the color first comes
 * from the type code of the newest step. The CondizioneRichiesta checks that follow, shaped like
 * those in WrapperRichiestaAssenza, can then override it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class WrapperRichiestaCambioTurno : BaseModel
    {
        [JsonProperty("idRichiesta")]
        public string IdRichiesta { get; set; }

        [JsonProperty("idRichiestaCambioTurno")]
        public string IdRichiestaCambioTurno { get; set; }

        [JsonProperty("numero")]
        public string Numero { get; set; }

        [JsonProperty("codiceTipoRichiesta")]
        public int CodiceTipoRichiesta { get; set; }

        [JsonProperty("flChiuso")]
        public bool FlChiuso { get; set; }

        /// <summary>
        /// Ignored by JSON, so it stays null unless set in code; the step ordering below uses each
        /// Step's own DataInserimento instead.
        /// </summary>
        [JsonIgnore]
        public DateTime? DataInserimento { get; set; }

        [JsonProperty("richiedente")]
        public Dipendente Richiedente { get; set; }

        /// <summary>
        /// Not nullable, so a missing key leaves DateTime.MinValue, while DataSostituto stays null.
        /// </summary>
        [JsonProperty("dataRichiedente"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime DataRichiedente { get; set; }

        [JsonProperty("sostituto")]
        public Dipendente Sostituto { get; set; }

        [JsonProperty("dataSostituto"), JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataSostituto { get; set; }

        [JsonProperty("nota")]
        public string Nota { get; set; }

        [JsonProperty("dettagli")]
        public List<DettaglioRichiestaCambioTurno> Dettagli { get; set; }

        [JsonProperty("steps")]
        public List<Step> Steps { get; set; }

        [JsonProperty("codiceCondizione")]
        public int CodiceCondizione { get; set; }

        Color colorDocumento;
        public Color ColorDocumento
        {
            get
            {
                if (CodiceCondizione < 0)
                {
                    // Sorts by date ascending and takes the last, so the newest dated step wins.
                    // Null dates sort first, equal dates keep their list order because OrderBy is
                    // stable, and a null or empty Steps gives null, which matches no case.
                    var lastStep = Steps?.OrderBy(Step => Step.DataInserimento).LastOrDefault();
                    // The literals equal TipoStepRichiesta constants 20 to 23. Codes 24, 25 or any
                    // other value leave colorDocumento as it was, e.g. the setter's value or an
                    // earlier read's color.
                    switch (lastStep?.CodiceTipoStepRichiesta)
                    {
                        // CREAZIONE_CAMBIO_TURNO
                        case 20:
                            colorDocumento = Color.OrangeRed;
                            break;
                        // ACCETTAZIONE_DIPENDENTE_SOSTITUTO
                        case 21:
                            colorDocumento = Color.DarkOrange;
                            break;
                        // AUTORIZZAZIONE_OPERATIVO_SEGMENTO
                        case 22:
                            colorDocumento = Color.Orange;
                            break;
                        // SCAMBIO_SERVIZI
                        case 23:
                            colorDocumento = Color.Green;
                            break;
                    }
                }
                // These checks run after the step branch and replace its color when
                // CodiceCondizione equals one of these constants; with no match at all, the
                // field's previous value is returned.
                if (CodiceCondizione == CondizioneRichiesta.CREATO)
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
