/*
 * Maps a published document from JSON and derives an icon name and colour from its file type for
 * display. Reading Estensione picks the icon by substring tests on TipoFile and, as a side effect,
 * sets ColorDocumento, so the colour is only meaningful after Estensione has been read. Icon,
 * Letto and ColorDocumento carry no JsonProperty attribute and are not filled by any code here.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class Documento : BaseModel
    {
        [JsonProperty("idPubblicazione")]
        public string IdPubblicazione { get; set; }

        [JsonProperty("idDipendente")]
        public string IdDipendente { get; set; }

        [JsonProperty("idFile")]
        public string IdFile { get; set; }

        [JsonProperty("nomeFile")]
        public string NomeFile { get; set; }

        [JsonProperty("tipoFile")]
        public string TipoFile { get; set; }

        [JsonProperty("dataCancellazione")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataCancellazione { get; set; }

        [JsonProperty("flVisibile")]
        public bool FlVisibile { get; set; }

        [JsonProperty("flMailInviata")]
        public bool FlMailInviata { get; set; }

        [JsonProperty("dtLettura")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DtLettura { get; set; }

        [JsonProperty("dtPubblicazione")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DtPubblicazione { get; set; }

        /// <summary>
        /// Serialized under its own property name, since no JsonProperty attribute renames it.
        /// </summary>
        public string Icon { get; set; }
        
        public bool Letto { get; set; }

        public Color ColorDocumento { get; set; }

        /// <summary>
        /// Backing field that the getter overwrites on every read.
        /// </summary>
        string estensione;
        /// <summary>
        /// Recomputed on each get, so a value assigned through the setter is replaced the next time
        /// the property is read.
        /// </summary>
        public string Estensione
        {
            get
            {

                estensione = "";
                // With no file type, a generic icon is returned and ColorDocumento keeps whatever
                // value it had before.
                if (TipoFile == null)
                {
                    estensione = "fas-file";
                  
                }
                else
                {
                    // Tests run in this order and use case-sensitive substring matching, so
                    // ".docx" matches ".doc" and ".xlsx" matches ".xls", while ".PDF" matches
                    // nothing.
                    if (TipoFile.Contains(".pdf"))
                    {
                        estensione = "fas-file-pdf";
                        ColorDocumento = Color.Red;

                    }
                    else if (TipoFile.Contains(".xls"))
                    {
                        estensione = "fas-file-excel";
                        ColorDocumento = Color.Green;
                    }
                    else if (TipoFile.Contains(".png") || TipoFile.Contains(".jpg"))
                    {
                        estensione = "fas-file-image";
                        ColorDocumento = Color.DarkOrange;
                    }
                    else if (TipoFile.Contains(".doc"))
                    {
                        estensione = "fas-file-word";
                        ColorDocumento = Color.DarkBlue;
                    }
                    else if (TipoFile.Contains(".txt"))
                    {
                        estensione = "fas-file-alt";
                        ColorDocumento = Color.Gray;
                    }
                    else if (TipoFile.Contains(".zip"))
                    {
                        // Any type that matches none of the tests leaves the result as an empty
                        // string and leaves ColorDocumento unchanged.
                        estensione = "fas-file-archive";
                        ColorDocumento = Color.LightGoldenrodYellow;
                    }
                }

                return estensione;
            }
            set
            {
                estensione = value;
            } }


    }
}
