/*
 * Generic response envelope with a result type, message and warning. It also carries an untyped
 * object, untyped lists and a result value that callers must interpret.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Models
{
    public class GeneralResult
    {
        [JsonProperty("warning")]
        public String Warning { get; set; }
        [JsonProperty("tipoResult")]
        public String TipoResult { get; set; }
        [JsonProperty("message")]
        public String Message { get; set; }
        /// <summary>
        /// The type is Object, so Newtonsoft fills in JSON objects and arrays as JObject and JArray
        /// tokens, not model types.
        /// </summary>
        [JsonProperty("oggettoResult")]
        public Object OggettoResult { get; set; }
        [JsonProperty("lstOggetti")]
        public List<Object> LstOggetti { get; set; }
        [JsonProperty("lstMessageResult")]
        public List<Object> LstMessageResult { get; set; }
        [JsonProperty("result")]
        public Object Result { get; set; }
        public GeneralResult() { }
        public static String TIPO_RESULT_KO = "ko";
        public static String TIPO_RESULT_OK = "ok";
    }
}
