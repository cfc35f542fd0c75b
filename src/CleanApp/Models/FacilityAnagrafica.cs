/*
 * Holds one location point as read from or written to JSON: its codes, descriptions, location ids
 * and an observable list of AttivitaOdgMobile items. CodicePuntoTag builds a display text from
 * Codice and CodiceTag on every read. ColorEseguito and FlEseguita carry a color and a flag under
 * their own member names.
 */
using System.Collections.ObjectModel;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Quasato.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace DipendenteAppCross.CleanApp.Models
{
    public class FacilityAnagrafica : BaseModel
    {
        [JsonProperty("codice")]
        public string Codice { get; set; }

        [JsonProperty("descrizione")]
        public string Descrizione { get; set; }

        [JsonProperty("descGerarchica")]
        public string DescGerarchica { get; set; }

        [JsonProperty("codiceTag")]
        public string CodiceTag { get; set; }

        [JsonProperty("codiceBeacon")]
        public string CodiceBeacon { get; set; }

        [JsonProperty("idUbicazione")]
        public string IdUbicazione { get; set; }

        [JsonProperty("lstAttivita")]
        public ObservableCollection<AttivitaOdgMobile> LstAttivita { get; set; }

        [JsonProperty("idOdgAssociato")]
        public string IdOdgAssociato { get; set; }

        [JsonProperty("descrizioneUbicazione")]
        public string DescrizioneUbicazione { get; set; }

        string codicePuntoTag;
        [JsonProperty("CodicePuntoTag")]
        public string CodicePuntoTag
        {
            // The text is rebuilt on each read. A null part becomes empty but the joining space
            // stays, so Codice "A1" with CodiceTag null gives "Codice: A1 ", and both null give a
            // single space.
            get
            {
                var codice = Codice != null ? "Codice: " + Codice : "";
                var tag = CodiceTag != null ? "Tag: " + CodiceTag : "";

                return codice + " " + tag;
            }
            set
            {
                codicePuntoTag = value;
            }
        }

        Color colorEseguito;
        [JsonProperty("ColorEseguito")]
        public Color ColorEseguito
        {
            get
            {
                return colorEseguito;
            }
            set
            {
                colorEseguito = value;
            }
        }

        /// <summary>
        /// It has no JsonProperty, so Json.NET reads and writes it under the member name
        /// FlEseguita.
        /// </summary>
        public bool FlEseguita { get; set; }

        /// <summary>
        /// Json.NET uses this public parameterless constructor when reading, so the mapping done by
        /// the other constructor is not applied to deserialized objects.
        /// </summary>
        public FacilityAnagrafica()
        {

        }

        /// <summary>
        /// Maps IdPuntoAssociato into the inherited Id and DescrizioneCompleta into DescGerarchica.
        /// LstAttivita is stored by reference, so later changes the caller makes to that collection
        /// show up here.
        /// </summary>
        public FacilityAnagrafica(string IdPuntoAssociato,
                                  string Codice,
                                  string CodiceTag,
                                  string Descrizione,
                                  string DescrizioneCompleta,
                                  string descrizioneUbicazione,
                                  ObservableCollection<AttivitaOdgMobile> LstAttivita)
        {
            Id = IdPuntoAssociato;
            this.Codice = Codice;
            this.CodiceTag = CodiceTag;
            this.Descrizione = Descrizione;
            DescGerarchica = DescrizioneCompleta;
            DescrizioneUbicazione = descrizioneUbicazione;
            this.LstAttivita = LstAttivita;
        }
    }
}
