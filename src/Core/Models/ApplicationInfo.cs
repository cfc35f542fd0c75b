/*
 * Reads the JSON keys singleTenant, versionNumber and versioneName into properties spelled the
 * same way. A missing key leaves false or null.
 */
using System;
using DipendenteAppCross.Core.Converters;
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Models
{
    public class ApplicationInfo
    {

        [JsonProperty("singleTenant")]
        public Boolean singleTenant
        {
            get; set;
        }

        [JsonProperty("versionNumber")]
        public String versionNumber
        {
            get; set;
        }

        [JsonProperty("versioneName")]
        public String versioneName
        {
            get; set;
        }
    }
}
