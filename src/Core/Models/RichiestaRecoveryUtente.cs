/*
 * Request body made of four public fields. origin is written under the capitalised key "Origin",
 * unlike the others.
 */
using System;
using Newtonsoft.Json;
namespace DipendenteAppCross.Core.Models
{
    public class RichiestaRecoveryUtente
    {
        [JsonProperty("email")]
        public String Email;
        [JsonProperty("tenant")]
        public String Tenant;
        [JsonProperty("Origin")]
        public String origin;
        [JsonProperty("clientRequestAddress")]
        public String ClientRequestAddress;
    }
}
