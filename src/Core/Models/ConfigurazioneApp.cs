/*
 * Holds six strings, from UtenteDispositivo to EndPoint, with no JsonProperty names, so Newtonsoft
 * keys them by their C# names. Id and equality come from BaseModel.
 */
using System;
using DipendenteAppCross.Core.Converters;
using Newtonsoft.Json;
using SQLite;

namespace DipendenteAppCross.Core.Models
{
    public class ConfigurazioneApp : BaseModel
    {
        public String UtenteDispositivo { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public String ChiaveAttivazione { get; set; }
        public String Tenant { get; set; }
        public String EndPoint { get; set; }

    }
}
