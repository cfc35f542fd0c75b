/*
 * Reads a push notification from JSON: a title, a text, and two strings, objectJson and typeClass,
 * whose contents are left to whoever reads them.
 */
using System;
using DipendenteAppCross.Core.Converters;
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Models
{
    public class NotificaPushToApp
    {
        /// <summary>
        /// Integer codes 1 and 2 for notification types, static but not readonly.
        /// </summary>
        public class TIPONOTIFICA
        {
            public static int RICHIESTA = 1;
            public static int PUBBLICAZIONE = 2;
        }
        #region PROPERTIES
        [JsonProperty("titoloNotifica")]
        public String titoloNotifica { get; set; }

        [JsonProperty("testoNotifica")]
        public String testoNotifica { get; set; }

        [JsonProperty("objectJson")]
        public String objectJson { get; set; }

        [JsonProperty("typeClass")]
        public String typeClass { get; set; }

        #endregion
    }
}
