/*
 * Holds a description and a list of AbilitaFunzione from JSON. Bindings are notified when the list
 * is replaced, but not when Descrizione changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DipendenteAppCross.Core.Converters;
using Newtonsoft.Json;
namespace DipendenteAppCross.Core.Models
{
    public class WrapperConfigurazioneApp : BaseModel, INotifyPropertyChanged
    {
        [JsonProperty("descrizione")]
        public String Descrizione { get; set; }

        private List<AbilitaFunzione> _lstFunzioni;
        [JsonProperty("lstFunzioni")]
        public List<AbilitaFunzione> LstFunzioni
        {
            get
            {
                return _lstFunzioni;
            }
            // Every assignment raises PropertyChanged for "LstFunzioni", even with the same list.
            // Adding or removing items raises nothing.
            set
            {
                _lstFunzioni = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LstFunzioni"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
