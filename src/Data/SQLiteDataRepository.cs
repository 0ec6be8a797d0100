/*
 * Lazily creates one process-wide holder of the app's SQLite connection, opened on a database file
 * in the app data directory, and hands that connection to the repositories. RebuildDB deletes the
 * file and opens a new connection on the same path, replacing the field that GetConnectionWithLock
 * returns.
 */
using System;
using System.IO;
using BralaVik.Helpers;
using SQLite;
using Xamarin.Essentials;
using static BralaVik.Helpers.Logging;

namespace BralaVik.Data
{
    public class SQLiteDataRepository
    {
        const string SQLiteDatabaseName = "lorsara.db3";
        /// <summary>
        /// Created on the first GetInstance call and reused after that.
        /// </summary>
        static SQLiteDataRepository _sqLiteDataRepository;
        SQLiteConnectionWithLock _sqLiteConnectionWithLock;
        string _dbPathAndName;

        SQLiteDataRepository()
        {
            BuildDB();
        }

        public static SQLiteDataRepository GetInstance()
        {
            if (_sqLiteDataRepository == null)
            {
                _sqLiteDataRepository = new SQLiteDataRepository();
            }
            return _sqLiteDataRepository;
        }

        /// <summary>
        /// Null if BuildDB failed, since the exception is only logged; repositories built before
        /// RebuildDB keep the connection they were given.
        /// </summary>
        public SQLiteConnectionWithLock GetConnectionWithLock()
        {
            return _sqLiteConnectionWithLock;
        }

        public static void RebuildDB()
        {
            Logging.GetInstance().Log(Level.Fatal, "Database corrupt, rebuild neccessary");
            var repository = GetInstance();
            if (File.Exists(repository._dbPathAndName))
            {
                File.Delete(repository._dbPathAndName);
            }
            GetInstance().BuildDB();
        }

        void BuildDB()
        {
            try
            {
                var folder = FileSystem.AppDataDirectory;
                _dbPathAndName = Path.Combine(folder, SQLiteDatabaseName);
                // With storeDateTimeAsTicks false, sqlite-net stores DateTime values as text
                // rather than tick counts.
                var options = new SQLiteConnectionString(_dbPathAndName, storeDateTimeAsTicks: false);
                _sqLiteConnectionWithLock = new SQLiteConnectionWithLock(options);
            }
            catch (Exception ex)
            {
                // On failure the connection field keeps its earlier value, null on the first
                // build, and the error is logged as fatal.
                Logging.GetInstance().Log(Level.Fatal, ex.Message, ex.StackTrace);
            }
        }
    }
}
