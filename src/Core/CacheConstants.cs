/*
 * Groups string keys and codes as public static fields: a cache key for user information, profile
 * codes, three CONF codes and three app identifiers.
 */
namespace DipendenteAppCross.Core
{
    public class CacheConstants
    {
        /// <summary>
        /// Every member is static and read through the class name, so this empty constructor adds
        /// nothing.
        /// </summary>
        public CacheConstants()
        {
        }

        /// <summary>
        /// Each profile and CONF value below equals its field name. Because these are static fields
        /// rather than const, none of them can serve as a switch case label.
        /// </summary>
        public static string KEYCACHE_USER_INFORMATION = "user_information";

        //PROFILI OPERA
        public static string OPE1 = "OPE1";
        public static string OPE2 = "OPE2";
        public static string OPE3 = "OPE3";
        public static string OPE4 = "OPE4";
        public static string OPE5 = "OPE5";
        public static string OPE6 = "OPE6";
        public static string OPE8 = "OPE8";

        //PROFILI HR
        public static string HR7 = "HR7";
        public static string HR8 = "HR8";
        public static string HR9 = "HR9";
        public static string HR10 = "HR10";
        public static string HR11 = "HR11";
        public static string HR12 = "HR12";
        public static string HR14 = "HR14";

        //PROFILI APP MOBILE
        public static string OPE17 = "OPE17";
        public static string OPE10 = "OPE10";
        public static string OPE11 = "OPE11";

        public static string HR15 = "HR15";
        public static string OPE18 = "OPE18";
        public static string OPE19 = "OPE19";
        public static string OPE20 = "OPE20";
        public static string OPE21 = "OPE21";



        public static string CONFDIP = "CONFDIP";
        public static string CONFPAI = "CONFPAI";
        public static string CONFCLEAN = "CONFCLEAN";

        /// <summary>
        /// Unlike the codes above, these values differ from their field names, e.g. DIPAPP holds
        /// "DIPENDENTE_APP".
        /// </summary>
        public static string DIPAPP = "DIPENDENTE_APP";
        public static string PAIAPP = "QUASATO_APP";
        public static string CLEANAPP = "CLEAN_APP";
    }
}
