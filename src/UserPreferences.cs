/*
 * Static helpers that keep app state between runs in Xamarin.Forms' Application.Current.Properties
 * dictionary, each value under one of the string keys declared below. Object values are turned
 * into JSON text by JsonHelper.ToJson on save and read back with FromJson on load; the selected
 * user, badge number and FCM token are stored as plain strings instead. Save and delete methods
 * change the in-memory dictionary and then start SavePropertiesAsync without awaiting it. Every
 * method reads Application.Current, so it must already exist; only LoadToken and LoadVersioneApp
 * check it for null first.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.CleanApp.Models;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;
using DipendenteAppCross.Quasato.Models;
using Xamarin.Forms;

namespace DipendenteAppCross
{
    public class UserPreferences
    {
        /// <summary>
        /// Each key names one dictionary entry, and a Save, Load and Delete method working on the
        /// same data must use the same key. The fields are static but not readonly, so assigning to
        /// one at run time changes which entry those methods touch.
        /// </summary>
        public static String KEYCACHE_USER_INFORMATION = "user_information";
        public static String KEYCACHE_SOGGETTI_ASSOCIATI = "soggetti_associati";
        public static String KEYCACHE_UTENTE = "utente";
        public static String KEYCACHE_PUSH = "push";
        public static String KEYCACHE_CONF_SCADENZE = "conf";
        public static String KEYCACHE_DIPENDENTE = "dipendente";


        public static String KEYCACHE_NUM_BADGE = "num_badge";

        /// <summary>
        /// This key and KEYCACHE_PUSH hold two separate token entries in different formats:
        /// KEYCACHE_TOKEN stores the string as it is, while KEYCACHE_PUSH stores it JSON-encoded.
        /// </summary>
        public static String KEYCACHE_TOKEN = "token";
        public static String KEYCACHE_CONFIGURATION = "settings";
        public static String KEYCACHE_VERSION = "version";
        public static String KEYCACHE_DT_INIZIO = "dt_inizio";
        public static String KEYCACHE_DT_FINE = "dt_fine";
        public static String KEYCACHE_ODG_QUASATO = "lst_quasato";
        public static String KEYCACHE_TIPO_QUASATO = "lst_tipo_quasato";
        public static String KEYCACHE_NOME = "nome_utente";
        public static String KEYCACHE_ULTIMO_PRODOTTO_USATO = "ultimo_prodotto_usato";
        public static String KEYCACHE_PUNTI_ATTIVITA = "lista_punti_attivita";

        public static string KEYCACHE_TAG_BADGIATO = "tag_badgiato";

        public static string KEYCACHE_DT_INIZIO_SERVIZIO = "dt_inizio_servizio";
        /// <summary>
        /// Metodo per il caricamento della configurazione app dalla cache del device
        /// </summary>
        public static ConfigurazioneApp LoadConfigurazioneApp()
        {
            ConfigurazioneApp objSaved = null;
            // A missing key, a value that is not a string (the as cast gives null) and an empty
            // string all make the method return null.
            if (Application.Current.Properties.ContainsKey(KEYCACHE_USER_INFORMATION))
            {
                var objFound = Application.Current.Properties[KEYCACHE_USER_INFORMATION] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    objSaved = JsonHelper.FromJson<ConfigurazioneApp>(objFound);
                }
            }
            return objSaved;
        }
        /// <summary>
        /// Metodo per il salvataggio della configurazione app nella cache del device
        /// </summary>
        public static void SaveConfigurazioneApp(ConfigurazioneApp app)
        {
            // When app is null the empty string is stored rather than the key being removed, so
            // LoadConfigurazioneApp returns null afterwards but ContainsKey still finds the key.
            string json = "";
            if (app != null)
            {
                json = JsonHelper.ToJson(app);
            }
            Application.Current.Properties[KEYCACHE_USER_INFORMATION] = json;
            // The Task from SavePropertiesAsync is discarded, so the method returns before the
            // write to storage finishes and any failure in it is not seen here.
            Application.Current.SavePropertiesAsync();
        }

        public static void DeleteConfigurazioneApp()
        {

            Application.Current.Properties.Remove(KEYCACHE_USER_INFORMATION);
            Application.Current.SavePropertiesAsync();
        }

        public static void DeleteTagAperto()
        {

            Application.Current.Properties.Remove(KEYCACHE_TAG_BADGIATO);
            Application.Current.SavePropertiesAsync();
        }

        public static void DeleteConfigurazioneVersion()
        {

            Application.Current.Properties.Remove(KEYCACHE_VERSION);
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Clears the in-memory dictionary but does not call SavePropertiesAsync, so storage only
        /// reflects the clear once properties are saved again.
        /// </summary>
        public static void SvuotaCache()
        {
            Application.Current.Properties.Clear();
        }

        /// <summary>
        /// Removes seven keys through six Delete calls, and each call starts its own
        /// SavePropertiesAsync. The selected user, badge number, user information, both tokens,
        /// settings and all three dates are left in place.
        /// </summary>
        public static void DeleteAllCache()
        {
            DeleteConfigurazioneApp();
            DeleteConfigurazioneVersion();
            DeleteDatiQuasato();
            DeleteUltimoProdottoUsato();
            DeleteListaAttivita();
            DeleteTagAperto();
        }


        public static void SaveUserSelected(string IdDipendente)
        {
            // A null or empty id is ignored and any earlier value stays, so this method cannot be
            // used to clear the selection.
            if (!String.IsNullOrEmpty(IdDipendente))
            {
                Application.Current.Properties[KEYCACHE_UTENTE] = IdDipendente;
                Application.Current.SavePropertiesAsync();
            }
        }

        public static string LoadUserSelected()
        {
            string objSaved = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_UTENTE))
            {
                // The id was stored as it is by SaveUserSelected, so it is read back with a cast
                // and not passed through JSON.
                objSaved = Application.Current.Properties[KEYCACHE_UTENTE] as string;
            }
            return objSaved;
        }


        public static void SaveNumBadgeSelected(string NumBadge)
        {
            if (!String.IsNullOrEmpty(NumBadge))
            {
                Application.Current.Properties[KEYCACHE_NUM_BADGE] = NumBadge;
                Application.Current.SavePropertiesAsync();
            }
        }

        public static string LoadNumBadgeSelected()
        {
            string objSaved = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_NUM_BADGE))
            {
                objSaved = Application.Current.Properties[KEYCACHE_NUM_BADGE] as string;
            }
            return objSaved;
        }

        public static void SaveUserInformation(User utente)
        {
            string json = "";
            if (utente != null)
            {
                json = JsonHelper.ToJson(utente);
            }
            // The User is stored under KEYCACHE_SOGGETTI_ASSOCIATI. KEYCACHE_USER_INFORMATION
            // holds the ConfigurazioneApp instead, so the names of the two keys do not match what
            // they hold.
            Application.Current.Properties[KEYCACHE_SOGGETTI_ASSOCIATI] = json;
            Application.Current.SavePropertiesAsync();
        }


        public static User LoadUserInformation()
        {
            User objSaved = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_SOGGETTI_ASSOCIATI))
            {
                var objFound = Application.Current.Properties[KEYCACHE_SOGGETTI_ASSOCIATI] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    objSaved = JsonHelper.FromJson<User>(objFound);
                }
            }
            return objSaved;
        }
        #region token push
        public static String LoadTokenPush()
        {
            string token = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_PUSH))
            {
                var objFound = Application.Current.Properties[KEYCACHE_PUSH] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    // SaveTokenPush stores the JSON form of the token, so it is decoded here
                    // rather than returned as the raw stored text.
                    token = JsonHelper.FromJson<string>(objFound);
                }
            }
            return token;
        }

        public static void SaveTokenPush(string token)
        {
            string json = "";
            // Only null is turned into the empty string. An empty token is still JSON-encoded and
            // stored.
            if (token != null)
            {
                json = JsonHelper.ToJson(token);
            }
            Application.Current.Properties[KEYCACHE_PUSH] = json;
            Application.Current.SavePropertiesAsync();
        }


        public static void SaveTokenFCM(string Token)
        {
            // A null or empty token is ignored and the previous KEYCACHE_TOKEN value stays in
            // place.
            if (!String.IsNullOrEmpty(Token))
            {
                Application.Current.Properties[KEYCACHE_TOKEN] = Token;
                Application.Current.SavePropertiesAsync();
            }
        }

        /// <summary>
        /// Reads the raw string written by SaveTokenFCM, not the JSON-encoded push token.
        /// </summary>
        public static string LoadToken()
        {
            string objSaved = null;
            // Because of this check the method returns null instead of throwing when no
            // Application exists yet.
            if (Application.Current != null)
            {
                if (Application.Current.Properties.ContainsKey(KEYCACHE_TOKEN))
                {
                    objSaved = Application.Current.Properties[KEYCACHE_TOKEN] as string;
                }
            }
            return objSaved;
        }
        #endregion

        #region Settings
        /// <summary>
        /// The settings wrapper is stored under the "settings" key. DeleteAllCache does not remove
        /// it, so it survives that call.
        /// </summary>
        public static WrapperConfigurazioneApp LoadSettings()
        {
            WrapperConfigurazioneApp objSaved = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_CONFIGURATION))
            {
                var objFound = Application.Current.Properties[KEYCACHE_CONFIGURATION] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    objSaved = JsonHelper.FromJson<WrapperConfigurazioneApp>(objFound);
                }
            }
            return objSaved;
        }
        /// <summary>
        /// A null wrapper stores the empty string, which LoadSettings reads back as null.
        /// </summary>
        public static void SaveSettings(WrapperConfigurazioneApp app)
        {
            string json = "";
            if (app != null)
            {
                json = JsonHelper.ToJson(app);
            }
            Application.Current.Properties[KEYCACHE_CONFIGURATION] = json;
            Application.Current.SavePropertiesAsync();
        }
        #endregion

        #region Versione app
        /// <summary>
        /// A null value stores the empty string, which LoadVersioneApp then turns into null.
        /// DeleteConfigurazioneVersion removes the key entirely.
        /// </summary>
        public static void SaveVersioneApp(ConfigurazioneProdottoMobile app)
        {
            string json = "";
            if (app != null)
            {
                json = JsonHelper.ToJson(app);
            }
            Application.Current.Properties[KEYCACHE_VERSION] = json;
            Application.Current.SavePropertiesAsync();
        }
        public static ConfigurazioneProdottoMobile LoadVersioneApp()
        {
            ConfigurazioneProdottoMobile objSaved = null;
            // Like LoadToken, this method returns null instead of throwing when
            // Application.Current is null.
            if (Application.Current != null)
            {
                if (Application.Current.Properties.ContainsKey(KEYCACHE_VERSION))
                {
                    var objFound = Application.Current.Properties[KEYCACHE_VERSION] as string;
                    if (!String.IsNullOrEmpty(objFound))
                    {
                        objSaved = JsonHelper.FromJson<ConfigurazioneProdottoMobile>(objFound);
                    }
                }
            }
            return objSaved;
        }
        #endregion

        #region dtInia e dt fine

        /// <summary>
        /// DateTime is a value type, so there is no null case and every call serializes and stores
        /// a date.
        /// </summary>
        public static void SaveDataInizio(DateTime dtInizio)
        {
            string json = "";
            json = JsonHelper.ToJson(dtInizio);
            Application.Current.Properties[KEYCACHE_DT_INIZIO] = json;
            Application.Current.SavePropertiesAsync();
        }

        public static DateTime? LoadDataInizio()
        {
            // This is the fallback when no date is stored: today at 00:00 local time. For example,
            // a call at 15:30 with no saved date returns the same day at 00:00. The return type
            // allows null, but the method never returns null.
            DateTime ora = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            if (Application.Current.Properties.ContainsKey(KEYCACHE_DT_INIZIO))
            {
                var objFound = Application.Current.Properties[KEYCACHE_DT_INIZIO] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    // A stored non-empty string replaces the fallback with the saved date.
                    ora = JsonHelper.FromJson<DateTime>(objFound);
                }
            }
            return ora;
        }

        public static void SaveDataFine(DateTime dtFine)
        {
            string json = "";
            json = JsonHelper.ToJson(dtFine);
            Application.Current.Properties[KEYCACHE_DT_FINE] = json;
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Uses the same midnight-today fallback as LoadDataInizio but returns a non-nullable
        /// DateTime.
        /// </summary>
        public static DateTime LoadDataFine()
        {
            DateTime ora = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            if (Application.Current.Properties.ContainsKey(KEYCACHE_DT_FINE))
            {
                var objFound = Application.Current.Properties[KEYCACHE_DT_FINE] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    ora = JsonHelper.FromJson<DateTime>(objFound);
                }
            }
            return ora;
        }

        /// <summary>
        /// Removes both the start and end dates with a single save, so afterwards both loads return
        /// today at midnight.
        /// </summary>
        public static void DeleteDate()
        {

            Application.Current.Properties.Remove(KEYCACHE_DT_INIZIO);
            Application.Current.Properties.Remove(KEYCACHE_DT_FINE);
            Application.Current.SavePropertiesAsync();
        }


        #endregion

        #region Quasato

        /// <summary>
        /// Removes the order-of-the-day list and the activity-type list together and starts one
        /// save. DeleteAllCache calls this method.
        /// </summary>
        public static void DeleteDatiQuasato()
        {

            Application.Current.Properties.Remove(KEYCACHE_ODG_QUASATO);
            Application.Current.Properties.Remove(KEYCACHE_TIPO_QUASATO);
            Application.Current.SavePropertiesAsync();
        }

        public static void SaveOdgsQuasato(List<OrdineDelGiorno> LstOdgsQuasato)
        {
            string json = "";
            // A null list stores the empty string and LoadOdgsQuasato returns null for it. An
            // empty but non-null list is still serialized.
            if (LstOdgsQuasato != null)
            {
                json = JsonHelper.ToJson(LstOdgsQuasato);
            }
            Application.Current.Properties[KEYCACHE_ODG_QUASATO] = json;
            Application.Current.SavePropertiesAsync();
        }

        public static List<OrdineDelGiorno> LoadOdgsQuasato()
        {
            List<OrdineDelGiorno> objSaved = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_ODG_QUASATO))
            {
                var objFound = Application.Current.Properties[KEYCACHE_ODG_QUASATO] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    objSaved = JsonHelper.FromJson<List<OrdineDelGiorno>>(objFound);
                }
            }
            return objSaved;
        }

        /// <summary>
        /// Stores under KEYCACHE_TIPO_QUASATO, the same key that DeleteDatiQuasato removes together
        /// with the order-of-the-day list.
        /// </summary>
        public static void SaveTipoAttivita(List<TipoAttivitaMobile> LstTipoQuasato)
        {
            string json = "";
            if (LstTipoQuasato != null)
            {
                json = JsonHelper.ToJson(LstTipoQuasato);
            }
            Application.Current.Properties[KEYCACHE_TIPO_QUASATO] = json;
            Application.Current.SavePropertiesAsync();
        }

        public static List<TipoAttivitaMobile> LoadTipoAttivita()
        {
            List<TipoAttivitaMobile> objSaved = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_TIPO_QUASATO))
            {
                var objFound = Application.Current.Properties[KEYCACHE_TIPO_QUASATO] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    objSaved = JsonHelper.FromJson<List<TipoAttivitaMobile>>(objFound);
                }
            }
            return objSaved;
        }

        public static void SaveListaPuntiAttivita(List<FacilityAnagrafica> LstFacility)
        {
            string json = "";
            // Only a list that GeneralUtil.IsFilledList accepts is serialized. Any other list
            // stores the empty string, which LoadListaAttivita reads back as null.
            if (GeneralUtil.IsFilledList<FacilityAnagrafica>(LstFacility))
            {
                json = JsonHelper.ToJson(LstFacility);
            }
            Application.Current.Properties[KEYCACHE_PUNTI_ATTIVITA] = json;
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Reads the KEYCACHE_PUNTI_ATTIVITA entry written by SaveListaPuntiAttivita and removed by
        /// DeleteListaAttivita.
        /// </summary>
        public static List<FacilityAnagrafica> LoadListaAttivita()
        {
            List<FacilityAnagrafica> objSaved = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_PUNTI_ATTIVITA))
            {
                var objFound = Application.Current.Properties[KEYCACHE_PUNTI_ATTIVITA] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    objSaved = JsonHelper.FromJson<List<FacilityAnagrafica>>(objFound);
                }
            }
            return objSaved;
        }

        /// <summary>
        /// Writes the KEYCACHE_TAG_BADGIATO entry that LoadTagBadgiato reads and DeleteTagAperto
        /// removes. A code that GeneralUtil.isFilledString rejects stores the empty string.
        /// </summary>
        public static void SavePuntoBadgiato(string codiceTagSalvato)
        {
            string json = "";
            if (GeneralUtil.isFilledString(codiceTagSalvato))
            {
                json = JsonHelper.ToJson(codiceTagSalvato);
            }
            Application.Current.Properties[KEYCACHE_TAG_BADGIATO] = json;
            Application.Current.SavePropertiesAsync();
        }

        public static string LoadTagBadgiato()
        {
            string objSaved = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_TAG_BADGIATO))
            {
                var objFound = Application.Current.Properties[KEYCACHE_TAG_BADGIATO] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    // The tag was JSON-encoded on save, so it is decoded here and not returned as
                    // the stored text.
                    objSaved = JsonHelper.FromJson<string>(objFound);
                }
            }
            return objSaved;
        }

        public static string LoadUltimoProdottoUsato()
        {
            string objSaved = null;
            if (Application.Current.Properties.ContainsKey(KEYCACHE_ULTIMO_PRODOTTO_USATO))
            {
                var objFound = Application.Current.Properties[KEYCACHE_ULTIMO_PRODOTTO_USATO] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    objSaved = JsonHelper.FromJson<string>(objFound);
                }
            }
            return objSaved;
        }

        /// <summary>
        /// A null name stores the empty string, which LoadUltimoProdottoUsato returns as null. An
        /// empty name is still JSON-encoded and stored.
        /// </summary>
        public static void SaveUltimoProdottoUsato(string nomeProdotto)
        {
            string json = "";
            if (nomeProdotto != null)
            {
                json = JsonHelper.ToJson(nomeProdotto);
            }
            Application.Current.Properties[KEYCACHE_ULTIMO_PRODOTTO_USATO] = json;
            Application.Current.SavePropertiesAsync();
        }

        public static void DeleteUltimoProdottoUsato()
        {
            Application.Current.Properties.Remove(KEYCACHE_ULTIMO_PRODOTTO_USATO);
            Application.Current.SavePropertiesAsync();
        }

        public static void DeleteListaAttivita()
        {
            Application.Current.Properties.Remove(KEYCACHE_PUNTI_ATTIVITA);
            Application.Current.SavePropertiesAsync();
        }
        #endregion

        #region DtInizioServizio
        /// <summary>
        /// Works like SaveDataInizio but uses its own key, so DeleteDate leaves this date in place.
        /// Only DeleteDataInizioServizio removes it.
        /// </summary>
        public static void SaveDataInizioServizio(DateTime dtInizio)
        {
            string json = "";
            json = JsonHelper.ToJson(dtInizio);
            Application.Current.Properties[KEYCACHE_DT_INIZIO_SERVIZIO] = json;
            Application.Current.SavePropertiesAsync();
        }


        public static void DeleteDataInizioServizio()
        {
            Application.Current.Properties.Remove(KEYCACHE_DT_INIZIO_SERVIZIO);
            Application.Current.SavePropertiesAsync();
        }

        public static DateTime? LoadDataInizioServizio()
        {
            // Uses the same fallback as LoadDataInizio: with nothing stored it returns today at
            // 00:00 and never null.
            DateTime ora = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            if (Application.Current.Properties.ContainsKey(KEYCACHE_DT_INIZIO_SERVIZIO))
            {
                var objFound = Application.Current.Properties[KEYCACHE_DT_INIZIO_SERVIZIO] as string;
                if (!String.IsNullOrEmpty(objFound))
                {
                    ora = JsonHelper.FromJson<DateTime>(objFound);
                }
            }
            return ora;
        }

        #endregion
    }
}
