/*
 * Wraps a result with a status, a message, optional cambio-turno and assenza request wrappers, and
 * an AutoNext flag.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class WrapperResultRichiesta : BaseModel
    {
        [JsonProperty("resultStatus")]
        public int ResultStatus { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("reqCambTrn")]
        public WrapperRichiestaCambioTurno ReqCambTrn { get; set; }

        [JsonProperty("reqAssenza")]
        public WrapperRichiestaAssenza ReqAssenza { get; set; }

        [JsonProperty("autoNext")]
        public bool AutoNext { get; set; }

        /// <summary>
        /// Compare ResultStatus with these values. A missing resultStatus key leaves 0, which
        /// equals neither.
        /// </summary>
        public static int OK = 1;
        public static int KO = 2;



	}
}
