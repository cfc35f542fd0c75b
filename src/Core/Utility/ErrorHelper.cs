/*
 * Reports an exception by writing it and its stack trace to debug output, then alerting the user
 * on the current main page.
 */
using System;
using System.Diagnostics;
using Xamarin.Forms;

namespace DipendenteAppCross.Core.Utility
{
    public static class ErrorHelper
    {
        #region Tools


        public static async void ManageError(this Exception ex)
        {
            Debug.WriteLine(ex);
            Debug.WriteLine(ex.StackTrace);
            // Tapping Dettagli returns true and opens a second alert with the message and stack
            // trace; Continua just closes.
            if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Attenzione",
            "Si è verificato un problema durante l'ultima operazione.", "Dettagli", "Continua"))
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Dettagli", "" + ex.Message + "\n\n" + ex.StackTrace, "OK");
            }

        }
        #endregion

    }
}
