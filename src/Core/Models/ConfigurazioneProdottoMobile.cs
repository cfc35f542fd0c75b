/*
 * Reads the flEasyplanApp flag and the versioneNumber string from JSON, with Id and equality from
 * BaseModel.
 */
using System;
using Newtonsoft.Json;

namespace DipendenteAppCross.Core.Models
{
    public class ConfigurazioneProdottoMobile : BaseModel
    {
        [JsonProperty("flEasyplanApp")]
        public Boolean FlEasyplanApp { get; set; }
        [JsonProperty("versioneNumber")]
        public String VersioneNumber { get; set; }
    }
}
