/*
 * Maps a type through public fields codice, descrizione and tipoProfilo under capitalized JSON
 * keys.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class TipoNotificaAutorizzativa : BaseModel
	{
		public TipoNotificaAutorizzativa()
		{

		}
		[JsonProperty("Codice")]
		public string codice;
		[JsonProperty("Descrizione")]
		public string descrizione;
		[JsonProperty("TipoProfilo")]
		public string tipoProfilo;

		/// <summary>
		/// These ids are the strings "1" to "3", compared with string equality rather than as
		/// numbers.
		/// </summary>
		public static string ID_CAMBIO_TURNO = "1";
		public static string ID_RICHIESTA_ASSENZE = "2";
		public static string ID_ACCETTAZIONE_RICHIESTA_ASSENZE = "3";
    }
}
