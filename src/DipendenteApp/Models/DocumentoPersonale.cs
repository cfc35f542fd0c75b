/*
 * Maps a personal payroll document from JSON, then derives a bold style for unread items and a
 * display label from the month and document kind. Both derived properties are computed on each
 * read from the mapped fields and hold no state of their own.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class DocumentoPersonale : BaseModel
    {
        [JsonProperty("mensilita")]
        public Mensilita Mensilita { get; set; }

        /// <summary>
        /// Non-nullable, so a document without this date holds DateTime's default value.
        /// </summary>
        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("dataEfficacia")]
        public DateTime DataEfficacia { get; set; }

        [JsonProperty("idDipendente")]
        public string IdDipendente { get; set; }

        [JsonProperty("idCedolino")]
        public string IdCedolino { get; set; }

        [JsonProperty("flPubblicato")]
        public bool FlPubblicato { get; set; }

        [JsonProperty("flMailInviata")]
        public bool FlMailInviata { get; set; }

        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("dataLettura")]
        public DateTime? DataLettura { get; set; }

        [JsonProperty("dataModifica")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime DataModifica { get; set; }

        [JsonProperty("tipoDocAmm")]
        public int TipoDocAmm { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Not mapped by any JsonProperty and not set by any code here.
        /// </summary>
        public bool Visibile { get; set; }

        public FontAttributes FontAttribute {
            get 
            { 
                // Bold when DataLettura is null or equals year 1, January 1, which is the same
                // value as DateTime.MinValue; any other date gives normal weight.
                if(DataLettura == null || (DataLettura != null && DateTime.Compare(DataLettura.Value, new DateTime(1, 1, 1)) == 0))
                {
                    return FontAttributes.Bold;
                }
                else
                {
                    return FontAttributes.None;
                }
            }
        }

        public string DescrBustaPaga
        {
            // Three parts joined by single spaces: a Mensilita with Descrizione "D" and TipoDocAmm
            // 0 gives "Busta paga  D " (two inner spaces, one trailing), while a null Mensilita
            // with TipoDocAmm 1 gives "  CUD". Codes other than 1 and 2 add nothing.
            get => $"{(Mensilita != null ? "Busta paga " : "")} {(Mensilita != null ? Mensilita.Descrizione : "")} {(TipoDocAmm == 1 ? "CUD" : TipoDocAmm == 2 ? "TFR" : TipoDocAmm == 0 ? "" : "")}";
        }

    }
}
