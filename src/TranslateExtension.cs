/*
 * Resolves a XAML Text key into a localized string from the embedded Resources resource. On iOS
 * and Android it uses the device culture from ILocalize. A key with no value raises an exception
 * instead of returning null.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using DipendenteAppCross.Properties;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DipendenteAppCross
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Stays null off iOS and Android. ResourceManager then uses the current UI culture.
        /// </summary>
        private CultureInfo ci;
        private const string ResourceId = "DipendenteAppCross.Properties.Resources";




        public string Text { get; set; }

        public TranslateExtension()
        {
            
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
             
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

            }


        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
         
            // An unset Text gives an empty string and performs no lookup.
            if (Text == null)
            {
                return "";
            }

    


            ResourceManager resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            var ret = resmgr.GetString(Text, ci);
            // The exception message names the key, the resource and the culture, so a missing
            // translation shows up as soon as the XAML loads.
            if (ret == null)
            {
                throw new ArgumentException(String.Format("Chiave {0} non trovata nelle risorse {1} per la lingua {2}", Text, ResourceId, ci?.Name), "Text");
            }
            return ret;
        }
    }
}
