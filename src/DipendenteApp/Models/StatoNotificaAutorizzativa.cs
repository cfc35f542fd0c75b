/*
 * Maps a status through public fields codice and descrizione under the JSON keys Codice and
 * Descrizione.
 */
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;

namespace DipendenteAppCross.DipendenteApp.Models
{
    public class StatoNotificaAutorizzativa : BaseModel
	{
		public StatoNotificaAutorizzativa()
		{

		}
		[JsonProperty("Codice")]
		public string codice;
		[JsonProperty("Descrizione")]
		public string descrizione;

		/// <summary>
		/// These codes are the strings "0" to "3", so codice is matched by string equality, e.g.
		/// codice == CODICE_ACCETTATA.
		/// </summary>
		public static string CODICE_IN_ACCETTAZIONE_DIPENDENTE = "0";
		public static string CODICE_IN_ACCETTAZIONE_AZIENDA = "1";
		public static string CODICE_ACCETTATA = "2";
		public static string CODICE_RIFIUTATA = "3";
	}
}
