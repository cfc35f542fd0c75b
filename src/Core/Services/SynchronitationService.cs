/*
 * Uploads stored TimbraturaDipendente rows. getInstance hands out one shared instance, and
 * startSyncTimbrature reads the rows through DbHelper and gives them to RestService, returning
 * early while isSynchronizing is true.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.Core.Models;
using DipendenteAppCross.Core.Utility;
using Plugin.Connectivity;
using DipendenteAppCross.Quasato.Models;
using Xamarin.Forms;
namespace DipendenteAppCross.Core.Services
{
    public class SynchronitationService
    {
        #region variables
        static SynchronitationService instance = null;
        public bool isSynchronizing = false;
        #endregion
        #region constructor
        /// <summary>
        /// Private constructor.
        /// </summary>
        SynchronitationService() { }
        #endregion

        #region Instance
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static SynchronitationService getInstance()
        {
            // Creation is lazy and uses no locking: the first caller creates the instance.
            if (instance == null)
            {
                instance = new SynchronitationService();
            }
            return instance;
        }
        #endregion

        /// <summary>
        /// Because it is async void, callers cannot await it or catch its exceptions. Control
        /// returns to them at the first await.
        /// </summary>
        public async void startSyncTimbrature()
        {
            if (isSynchronizing)
                return;
            List<TimbraturaDipendente> LstTimbrature = DbHelper.SelectTimbrature();
            if (GeneralUtil.IsFilledList(LstTimbrature))
            {
                // The flag is set before the await, so a call made while the upload is pending
                // returns at the first check.
                isSynchronizing = true;
                await new RestService(false).SaveTimbratureDipendente(LstTimbrature);
            }
        }
    }
}
