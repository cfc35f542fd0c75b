/*
 * Reads a push-notification result from JSON. It holds tipoResult, compared against TIPORESULT_OK
 * and TIPORESULT_KO, a message, and a list of ids in lstIdRegistrationToDelete.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.Core.Converters;
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Models
{
    public class ResultNotificaPush
    {
        #region Constant
        /// <summary>
        /// These are static but not readonly, so assigning them changes every comparison made
        /// against them.
        /// </summary>
        public static String TIPORESULT_OK = "ok";
        public static String TIPORESULT_KO = "ko";
        #endregion
        [JsonProperty("tipoResult")]
        public String tipoResult { get; set; }

        [JsonProperty("message")]
        public String message { get; set; }

        [JsonProperty("lstIdRegistrationToDelete")]
        public List<String> lstIdRegistrationToDelete { get; set; }
    }
}
