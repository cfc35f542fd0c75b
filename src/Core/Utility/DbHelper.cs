/*
 * Wraps the SQLite connection obtained through DependencyService in blocking create, insert,
 * delete and select helpers for four model tables: TimbraturaDipendente, LogApp, LogExeptionApp
 * and OrdineDelGiorno. Every method fetches the connection anew and does nothing when it is null.
 * Each async sqlite-net call is blocked on with Wait() or Result, so callers get synchronous
 * results. A table's CreateTable method has to run before the insert, delete or select methods
 * touch that table. Rows are deleted by their string id, one statement per id, except
 * OrdineDelGiorno, which is emptied as a whole.
 */
using System;
using System.Collections.Generic;
using DipendenteAppCross.Core.Interface;
using DipendenteAppCross.Core.Models;
using SQLite;
using Xamarin.Forms;

namespace DipendenteAppCross.Core.Utility
{
    public static class DbHelper
    {
        public static void CreateTableTimbrature()
        {
            // CreateTableAsync builds the table from the model's mapping when it is missing, so
            // calling this on every start does not fail. A null connection skips it silently.
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null)
                connection.CreateTableAsync<TimbraturaDipendente>().Wait();
        }

        /// <summary>
        /// Returns true only after the insert has completed, and false when the connection or the
        /// record is null. A failing insert is not swallowed: Wait() surfaces it as an
        /// AggregateException, which the catch rethrows unchanged to the caller.
        /// </summary>
        public static bool InsertTimbrature(TimbraturaDipendente NewTimbratura)
        {
            bool Inserita = false;
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null && NewTimbratura != null)
            {
                try
                {
                    connection.InsertAsync(NewTimbratura).Wait();
                    Inserita = true;
                }
                catch (Exception)
                {
                    throw;
                }

            }
            return Inserita;
        }

        /// <summary>
        /// Deletes the row whose id matches each entry in LstId, one parameterised statement per
        /// id. Each statement is waited on before the next, and there is no transaction, so a
        /// failure midway leaves the earlier ids already deleted. A null or empty list, or an id
        /// with no row, deletes nothing.
        /// </summary>
        public static void DeleteTimbrature(List<string> LstId)
        {
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null && LstId != null && LstId.Count > 0)
            {
                foreach (var ID in LstId)
                {
                    connection.QueryAsync<TimbraturaDipendente>("DELETE FROM TimbraturaDipendente where id = ?", ID).Wait();
                }
            }
        }

        /// <summary>
        /// Returns all rows, blocking on Result until the query finishes. An empty table gives an
        /// empty list, but no connection gives null, so callers must check for null.
        /// </summary>
        public static List<TimbraturaDipendente> SelectTimbrature()
        {
            List<TimbraturaDipendente> result = null;
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null)
            {
                var query = connection.QueryAsync<TimbraturaDipendente>("SELECT * FROM TimbraturaDipendente");

                if (query != null)
                {
                    result = query.Result;
                }
            }
            return result;
        }


        /// <summary>
        /// Creates the table that InsertLogExeption, SelectLogExeptions and DeleteLog work on.
        /// </summary>
        public static void CreateTableLogExeption()
        {
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null)
                connection.CreateTableAsync<LogExeptionApp>().Wait();
        }

        /// <summary>
        /// Creates the table that InsertLogApp, SelectLogApps and DeleteLogApp work on.
        /// </summary>
        public static void CreateTableLogApps()
        {
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null)
                connection.CreateTableAsync<LogApp>().Wait();
        }
        /// <summary>
        /// Same contract as InsertTimbrature for LogApp records, such as those built by
        /// GeneralUtil.GetLogApp: true after a completed insert, false for a null connection or
        /// log, and failures rethrown.
        /// </summary>
        public static bool InsertLogApp(LogApp log)
        {
            bool Inserita = false;
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null && log != null)
            {
                try
                {
                    connection.InsertAsync(log).Wait();
                    Inserita = true;
                }
                catch (Exception)
                {
                    throw;
                }

            }
            return Inserita;
        }

        /// <summary>
        /// Removes LogApp rows one id at a time in list order; a null or empty list does nothing.
        /// </summary>
        public static void DeleteLogApp(List<string> LstId)
        {
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null && LstId != null && LstId.Count > 0)
            {
                foreach (var ID in LstId)
                {
                    connection.QueryAsync<TimbraturaDipendente>("DELETE FROM LogApp where id = ?", ID).Wait();
                }
            }
        }


        /// <summary>
        /// Null when there is no connection, otherwise every stored LogApp row, read synchronously
        /// through Result.
        /// </summary>
        public static List<LogApp> SelectLogApps()
        {
            List<LogApp> result = null;
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null)
            {
                var query = connection.QueryAsync<LogApp>("SELECT * FROM LogApp");

                if (query != null)
                {
                    result = query.Result;
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the table used by InsertOdgExtra, SelectOdgExtra and DeleteOdgExtra.
        /// </summary>
        public static void CreateTableOdgExtra()
        {
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null)
                connection.CreateTableAsync<OrdineDelGiorno>().Wait();
        }

        /// <summary>
        /// Stores an exception log record, such as one built by GeneralUtil.GetLogExeption. Returns
        /// false only for a null connection or log, and rethrows insert failures.
        /// </summary>
        public static bool InsertLogExeption(LogExeptionApp log)
        {
            bool Inserita = false;
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null && log != null)
            {
                try
                {
                    connection.InsertAsync(log).Wait();
                    Inserita = true;
                }
                catch (Exception)
                {
                    throw;
                }

            }
            return Inserita;
        }

        /// <summary>
        /// Deletes LogExeptionApp rows by id, with one waited statement per id; a null or empty
        /// list does nothing.
        /// </summary>
        public static void DeleteLog(List<string> LstId)
        {
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null && LstId != null && LstId.Count > 0)
            {
                foreach (var ID in LstId)
                {
                    connection.QueryAsync<TimbraturaDipendente>("DELETE FROM LogExeptionApp where id = ?", ID).Wait();
                }
            }
        }


        public static List<LogExeptionApp> SelectLogExeptions()
        {
            List<LogExeptionApp> result = null;
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null)
            {
                var query = connection.QueryAsync<LogExeptionApp>("SELECT * FROM LogExeptionApp");

                if (query != null)
                {
                    result = query.Result;
                }
            }
            return result;
        }


        /// <summary>
        /// Inserts one OrdineDelGiorno row with the same true, false and rethrow contract as the
        /// other insert methods.
        /// </summary>
        public static bool InsertOdgExtra(OrdineDelGiorno NewOdgExtra)
        {
            bool Inserita = false;
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null && NewOdgExtra != null)
            {
                try
                {
                    connection.InsertAsync(NewOdgExtra).Wait();
                    Inserita = true;
                }
                catch (Exception)
                {
                    throw;
                }

            }
            return Inserita;
        }

        /// <summary>
        /// Empties the whole OrdineDelGiorno table in one statement, unlike the other delete
        /// methods, which take a list of ids.
        /// </summary>
        public static void DeleteOdgExtra()
        {
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null)
                connection.QueryAsync<OrdineDelGiorno>("DELETE FROM OrdineDelGiorno");
        }

        /// <summary>
        /// Returns every OrdineDelGiorno row, or null when no connection is available.
        /// </summary>
        public static List<OrdineDelGiorno> SelectOdgExtra()
        {
            List<OrdineDelGiorno> result = null;
            var connection = DependencyService.Get<ISQLiteDb>().GetConnection();

            if (connection != null)
            {
                var query = connection.QueryAsync<OrdineDelGiorno>("SELECT * FROM OrdineDelGiorno");

                if (query != null)
                {
                    result = query.Result;
                }
            }
            return result;
        }
    }
}
