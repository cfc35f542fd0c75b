/*
 * Model for an activity that is exchanged as JSON through Newtonsoft.Json and bound to the UI
 * through INotifyPropertyChanged. Most properties map to JSON keys, and the four DateTime? fields
 * go through MillisecondEpochConverter. FlEseguito drives the computed StatusAttivita and
 * ColorAttivita. The JsonIgnore members hold state that exists only on the client side.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DipendenteAppCross.Quasato.Models
{
    public class AttivitaOdgMobile : BaseModel, INotifyPropertyChanged
    {
        private bool _isAttSelected;
        private bool _flEseguito;
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("idDipendente")]
        public String IdDipendente { get; set; }
        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("dataBegin")]
        public DateTime? DataBegin { get; set; }
        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("dataEnd")]
        public DateTime? DataEnd { get; set; }
        [JsonProperty("idServizio")]
        public String IdServizio { get; set; }
        [JsonProperty("idTipoAttivita")]
        public String IdTipoAttivita { get; set; }
        [JsonProperty("descrizione")]
        public String Descrizione { get; set; }
        [JsonProperty("idNodoAssociato")]
        public String IdNodoAssociato { get; set; }
        [JsonProperty("codice")]
        public String Codice { get; set; }
        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("timeInizio")]
        public DateTime? TimeInizio { get; set; }
        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("timeFine")]
        public DateTime? TimeFine { get; set; }
        [JsonProperty("flAbilitaReportApp")]
        public bool FlAbilitaReportApp { get; set; }
        [JsonProperty("lstTipoAttivita")]
        public List<TipoAttivitaMobile> LstTipoAttivita { get; set; }

        /// <summary>
        /// The setter raises three notifications because StatusAttivita and ColorAttivita are
        /// computed from this flag and have no setters of their own. Without the extra two, bound
        /// text and color would not refresh when the flag changes. Assigning the same value raises
        /// nothing.
        /// </summary>
        [JsonProperty("flEseguito")]
        public bool FlEseguito
        {
            get { return _flEseguito; }
            set
            {
                if (_flEseguito != value)
                {
                    _flEseguito = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FlEseguito)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusAttivita)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ColorAttivita)));
                }
            }
        }

        /// <summary>
        /// Selection state that JsonIgnore keeps out of both serialization and deserialization; it
        /// notifies only on a change.
        /// </summary>
        [JsonIgnore]
        public bool IsAttSelected
        {
            get { return _isAttSelected; }
            set
            {
                if (_isAttSelected != value)
                {
                    _isAttSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAttSelected)));
                }
            }
        }

        /// <summary>
        /// Recomputed on each read: true gives "Eseguita", false gives "Da eseguire".
        /// </summary>
        [JsonIgnore]
        public String StatusAttivita { get { return FlEseguito ? "Eseguita" : "Da eseguire"; } }

        /// <summary>
        /// Recomputed on each read: true gives green, false gives red.
        /// </summary>
        [JsonIgnore]
        public Color ColorAttivita { get { return FlEseguito ? Color.Green : Color.Red; } }

        /// <summary>
        /// Plain auto-property that raises no PropertyChanged, so a view bound to it keeps the
        /// value it read first.
        /// </summary>
        [JsonIgnore]
        public FontAttributes FontAttributes { get; set; }
    }
}
