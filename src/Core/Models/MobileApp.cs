/*
 * Numbers seven app types as the strings "0" to "6"; for example, DIPENDENTE_APP_XAMARIN is "4".
 * The fields are static but not readonly.
 */
using System;

namespace DipendenteAppCross.Core.Models
{
    public class MobileApp : BaseModel
    {
        public static String CRM_APP = "0";
        public static String DIPENDENTE_APP = "1";
        public static String FOGLIOMARCIA_APP = "2";
        public static String QUASATO_APP = "3";
        public static String DIPENDENTE_APP_XAMARIN = "4";
        public static String FACILITY_APP = "5";
        public static String ESATTORE_APP = "6";

    }
}
