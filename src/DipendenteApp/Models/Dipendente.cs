/*
 * Maps an employee record from JSON, converting its dates through MillisecondEpochConverter, and
 * adds computed members for dismissal state, full name and age. The computed members are marked
 * JsonIgnore or are methods, so they never enter the payload.
 */
using DipendenteAppCross.Core.Converters;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using System;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class Dipendente : BaseModel
    {
        [JsonProperty("matricola")]
        public string Matricola { get; set; }

        [JsonProperty("nome")]
        public string Nome { get; set; }

        [JsonProperty("cognome")]
        public string Cognome { get; set; }

        /// <summary>
        /// Nullable so a missing birth date stays null; GetAge then returns 0.
        /// </summary>
        [JsonProperty("dataNascita")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataNascita { get; set; }

        [JsonProperty("cittaNascita")]
        public string CittaNascita { get; set; }

        [JsonProperty("dataAssunzione")]
        [JsonConverter(typeof(MillisecondEpochConverter))]
        public DateTime? DataAssunzione { get; set; }

        [JsonProperty("nomeAzienda")]
        public string NomeAzienda { get; set; }

        [JsonProperty("nomeUnitaLocale")]
        public string NomeUnitaLocale { get; set; }

        [JsonProperty("nomeSegmento")]
        public string NomeSegmento { get; set; }

        [JsonProperty("contratto")]
        public string Contratto { get; set; }

        [JsonProperty("qualifica")]
        public string Qualifica { get; set; }

        [JsonProperty("livello")]
        public string Livello { get; set; }

        [JsonProperty("idAziendale")]
        public string IdAziendale { get; set; }

        [JsonProperty("idUnitaLocale")]
        public string IdUnitaLocale { get; set; }

        [JsonProperty("idSegmento")]
        public string IdSegmento { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("codiceFiscale")]
        public string CodiceFiscale { get; set; }
        
        [JsonConverter(typeof(MillisecondEpochConverter))]
        [JsonProperty("dataLicenziamento")]
        public DateTime? DataLicenziamento { get; set; }

        /// <summary>
        /// True as soon as any DataLicenziamento value is present, whatever the date.
        /// </summary>
        [JsonIgnore]
        public bool IsLicenziato => DataLicenziamento.HasValue;

        /// <summary>
        /// String concatenation treats null as empty, so Nome "A" with a null Cognome gives "A "
        /// with a trailing space.
        /// </summary>
        [JsonIgnore]
        public string NomeCognome => Nome + " " + Cognome;

        /// <summary>
        /// Computes whole years from DataNascita to today, returning 0 when the birth date is null.
        /// </summary>
        public int GetAge()
        {
            var dtToday = DateTime.Today;
            int age = 0;
            if (DataNascita.HasValue)
            {
                age = dtToday.Year - DataNascita.Value.Year;
                // Subtracts one when the birthday has not yet come this year: born 15 June of year
                // Y and today 1 March of Y+24 gives 24, then today.AddYears(-24) is 1 March of Y,
                // which is earlier than the birth date, so the age becomes 23. Someone born on 29
                // February is counted a year older only from 1 March in non-leap years.
                if (DataNascita > dtToday.AddYears(-age)) age--;
            }
            return age; 
        }

    }


}
