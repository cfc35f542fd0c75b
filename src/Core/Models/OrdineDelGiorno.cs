/*
 * Models one OrdineDelGiorno entry read from JSON: ids, date, start and end times, shift codes,
 * flags, activities and stamp counts, plus display-only values for the UI. BooleanVisibleConvert
 * and IconOdgConverter read FlAnnullato and DtLettura from it to choose visibility and icons.
 * Equality uses BaseModel's Id, not IdOrdineGiorno.
 */
using System;
using System.Collections.ObjectModel;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Quasato.Models;
using Newtonsoft.Json;
using Xamarin.Forms;



namespace DipendenteAppCross.Core.Models
{
    public class OrdineDelGiorno : BaseModel, IComparable
    {
        #region Proprieties
        [JsonProperty("idOrdineGiorno")]
        public String IdOrdineGiorno { get; set; }
        [JsonProperty("idServizio")]
        public String IdServizio { get; set; }
        [JsonProperty("matricola")]
        public String Matricola { get; set; }
        [JsonProperty("codiceFiscale")]
        public String CodiceFiscale { get; set; }
        [JsonProperty("riga")]
        public String Riga { get; set; }
        [JsonProperty("alias")]
        public String Alias { get; set; }
        /// <summary>
        /// The three dates DtOrdineGiorno, DtLettura and DtPaghe go through
        /// MillisecondEpochConverter instead of Newtonsoft's default date parsing.
        /// </summary>
        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("dtOrdineGiorno")]
        public DateTime? DtOrdineGiorno { get; set; }
        [JsonProperty("hhInizio")]
        public String HhInizio { get; set; }
        [JsonProperty("hhFine")]
        public String HhFine { get; set; }
        [JsonProperty("codiceTurno")]
        public String CodiceTurno { get; set; }
        [JsonProperty("codiceTurnoVis")]
        public String CodiceTurnoVis { get; set; }
        [JsonProperty("descrizione")]
        public String Descrizione { get; set; }
        [JsonProperty("nota")]
        public String Nota { get; set; }
        [JsonProperty("idSegmentoDip")]
        public String IdSegmentoDip { get; set; }
        [JsonProperty("idNodoAssociato")]
        public String IdNodoAssociato { get; set; }
        [JsonProperty("idDipendente")]
        public String IdDipendente { get; set; }
        /// <summary>
        /// The converters treat null, or exactly new DateTime(1, 1, 1), as unread and any other
        /// value as read.
        /// </summary>
        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("dtLettura")]
        public DateTime? DtLettura { get; set; }
        /// <summary>
        /// Ignored in both directions, so these two dates stay null unless code sets them.
        /// </summary>
        [JsonIgnore]
        public DateTime? DataInserimento { get; set; }
        [JsonIgnore]
        public DateTime? DataModifica { get; set; }
        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("dtPaghe")]
        public DateTime? DtPaghe { get; set; }
        [JsonProperty("flMostraVentiquattro")]
        public bool FlMostraVentiquattro { get; set; }
        [JsonProperty("flScavallo")]
        public bool FlScavallo { get; set; }
        [JsonProperty("flAnnullato")]
        public bool FlAnnullato { get; set; }
        [JsonProperty("lstAttivita")]
        public ObservableCollection<AttivitaOdgMobile> LstAttivita { get; set; }
        [JsonProperty("countTimbraturaEntrata")]
        public int CountTimbraturaEntrata { get; set; }
        [JsonProperty("countTimbraturaUscita")]
        public int CountTimbraturaUscita { get; set; }
        /// <summary>
        /// From here on, properties without JsonProperty are still serialized by Newtonsoft under
        /// their C# names, computed ones included.
        /// </summary>
        public bool Letto { get; set; }
        /// <summary>
        /// Example: HhInizio "08:00" and HhFine "14:00" give the date as dd/MM/yyyy, then "  08:00
        /// 14:00 " with doubled spaces and a trailing space. A null date formats as empty text.
        /// </summary>
        public String FullDescrizione { get { return String.Format("{0:dd/MM/yyyy} {1} {2} ", DtOrdineGiorno, " " + HhInizio, " " + HhFine); } }

        /// <summary>
        /// Example: "08:00" and "14:00" give "08:00 -14:00 ", with no space after the dash.
        /// </summary>
        public String Periodo { get { return String.Format("{0} {1} ", HhInizio, "-" + HhFine); } }

        public Color AlertColor { get; set; }
        public FontAttributes FontAttributes { get; set; }

        [JsonProperty("flExtraCreato")]
        public bool FlExtraCreato { get; set; }

        [JsonProperty("flExtra")]
        public bool FlExtra { get; set; }

        /// <summary>
        /// These backing fields only store values and raise no change notification.
        /// </summary>
        private bool odgProprietario;

        public bool OdgProprietario
        {
            get { return odgProprietario; }
            set { odgProprietario = value; }
        }

        private String statusOdg;

        public String StatusOdg
        {
            get { return statusOdg; }
            set { statusOdg = value; }
        }

        

        private Color colorDocumento;

        public Color ColorDocumento
        {
            get { return colorDocumento; }
            set { colorDocumento = value; }
        }

        
        private Color colorOdg;

        public Color ColorOdg
        {
            get { return colorOdg; }
            set { colorOdg = value; }
        }
        #endregion
        #region Metodi

        /// <summary>
        /// Any sort that relies on IComparable, such as List.Sort with the default comparer, throws
        /// NotSupportedException here.
        /// </summary>
        public int CompareTo(object obj)
        {
            throw new NotSupportedException();
        }

        #endregion

    }

}
