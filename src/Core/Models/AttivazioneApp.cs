/*
 * Both properties carry an unnamed JsonProperty, so their JSON keys are the C# names.
 */
using System;
using Newtonsoft.Json;
namespace DipendenteAppCross.Core.Models
{
    public class AttivazioneApp
    {
        [JsonProperty]
        public String CodiceAttivazione { get; set; }

        [JsonProperty]
        public String Password { get; set; }
    }
}
