/*
 * Collects small static helpers: an id generator, emptiness checks for strings, lists and
 * collections, and UTC timestamps truncated to whole seconds. It also has factory methods for log
 * records and a reader for NDEF text records. The log factories combine the id generator and the
 * timestamp helper with the version, build and device identifier from platform services. They
 * produce the LogApp and LogExeptionApp records that DbHelper stores.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using DipendenteAppCross.Core.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using DipendenteAppCross.Core.Interface;

namespace DipendenteAppCross.Core.Utility
{
    #region GeneralUtil
    public static class GeneralUtil
    {
        /// <summary>
        /// Builds an id of the form GGyyyyMM-ddHH-mmss-0fff- followed by 12 random letters or
        /// digits, 36 characters in all, from local time. Random is seeded from a new Guid's hash,
        /// so instances created in quick succession do not start from the same clock-based seed.
        /// </summary>
        public static string generate()
        {
            
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var tempDate = System.DateTime.Now.ToLocalTime();
            var random = new Random(Guid.NewGuid().GetHashCode());
            var strRandom = new string(Enumerable.Repeat(chars, 12)
                .Select(s => s[random.Next(s.Length)]).ToArray());

            string[] crumbs = { "yyyy", "MM", "dd", "HH", "mm", "ss", "fff" };
            var yy = tempDate.ToString(crumbs[0]);
            var MM = tempDate.ToString(crumbs[1]);
            var dd = tempDate.ToString(crumbs[2]);
            var HH = tempDate.ToString(crumbs[3]);
            var mm = tempDate.ToString(crumbs[4]);
            var ss = tempDate.ToString(crumbs[5]);
            var SSS = tempDate.ToString(crumbs[6]);

            return "GG" + yy + MM + "-" + dd + HH + "-" + mm + ss + "-0" + SSS + "-" +
                          strRandom;
        }


        public static bool isFilledString(this string stringa)
        {
            return !isEmptyString(stringa);
        }
        /// <summary>
        /// Only null and the exact empty string count as empty; a string of spaces counts as
        /// filled.
        /// </summary>
        public static bool isEmptyString(string stringa)
        {
            return (stringa == null || stringa.Equals(""));
        }

        /// <summary>
        /// UTC now with milliseconds dropped; the new DateTime has Kind Unspecified, not Utc.
        /// </summary>
        public static DateTime GetDateToday()
        {
            var dt = DateTime.UtcNow;
            var date = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);

            return date;
        }
        /// <summary>
        /// Fills a LogExeptionApp with a fresh generated id, the device identifier, and the given
        /// user and exception text. It adds an app label of the form DipendenteApp
        /// v.&lt;version&gt; b.&lt;build&gt; and the current UTC time to the second.
        /// </summary>
        public static LogExeptionApp GetLogExeption(string utenteDispositivo, string exeption)
        {
            var VersCode = DependencyService.Get<IAppVersion>().GetVersion();
            var BuildCode = DependencyService.Get<IAppVersion>().GetBuild();
            var idDispositivo = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            LogExeptionApp log = new LogExeptionApp();
            log.Id = GeneralUtil.generate();
            log.CodiceDispositivo = idDispositivo;
            log.UtenteDispositivo = utenteDispositivo;
            log.TipoOperazione = exeption;
            log.TipoApp = "DipendenteApp v." + VersCode+" b."+BuildCode;
            log.DataRichiesta = GeneralUtil.GetDateToday();

            return log;
        }

        /// <summary>
        /// Same as GetLogExeption, but builds a LogApp carrying a general message.
        /// </summary>
        public static LogApp GetLogApp(string utenteDispositivo, string message)
        {
            var VersCode = DependencyService.Get<IAppVersion>().GetVersion();
            var BuildCode = DependencyService.Get<IAppVersion>().GetBuild();
            var idDispositivo = DependencyService.Get<IDeviceInterface>().GetIdentifier();
            LogApp log = new LogApp();
            log.Id = GeneralUtil.generate();
            log.CodiceDispositivo = idDispositivo;
            log.UtenteDispositivo = utenteDispositivo;
            log.TipoOperazione = message;
            log.TipoApp = "DipendenteApp v." + VersCode + " b." + BuildCode;
            log.DataRichiesta = GeneralUtil.GetDateToday();

            return log;
        }
        public static bool IsFilledList<T>(this List<T> list)
        {
            return list != null && list.Count() > 0;
        }

        public static bool IsFilledCollection<T>(ObservableCollection<T> list)
        {
            return list != null && list.Count() > 0;
        }

        /// <summary>
        /// Adds items one by one, so the collection raises a change notification for each item;
        /// items must not be null.
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> coll, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                coll.Add(item);
            }
        }

        /// <summary>
        /// Returns milliseconds since the Unix epoch for UTC now truncated to seconds, so the value
        /// is always a multiple of 1000. For example, one minute past the epoch gives 60000.
        /// </summary>
        public static long GetDateTodayTimeStamp()
        {
            var dt = DateTime.UtcNow;
            DateTime date = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
            long unixTime = (long)(date - new DateTime(1970, 1, 1)).TotalMilliseconds;
            return unixTime;
        }
        /// <summary>
        /// Decodes only the first record of the message as an NFC Forum text record. Returns an
        /// empty string when the message is null or empty, or when the payload is null.
        /// </summary>
        public static string ReadNDEFMEssage(NdefLibrary.Ndef.NdefMessage message)
        {
            string text = "";

           

            if (message != null && message.Count > 0)
            {
                var payload = message.ElementAt(0).Payload;

                // The first byte of the payload represents the encoding type (| 128 -> UTF-16) | The rest is the language code "en", here we skip it
                if (payload != null)
                {
                    var textEncoding = ((payload[0] & 128) == 0) ? "UTF-8" : "UTF-16";

                    // Get the Language Code
                    var languageCodeLength = payload[0] & 63;

                    text = (textEncoding == "UTF-8" ? System.Text.Encoding.UTF8 : System.Text.Encoding.BigEndianUnicode).GetString(payload, languageCodeLength + 1, payload.Length - languageCodeLength - 1);
                }

            }

            return text;
        }
    }

    #endregion
}
