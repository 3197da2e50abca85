using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;

namespace BusinessFacade.Provider
{
    /// <summary>
    /// SQLite access to the current database. Its path is kept in the registry, so the three
    /// programs work on the database cellAnalyst opened last.
    /// </summary>
    public static class SqliteProvider
    {
        #region Constants

        private const string RegistryKeyName = "SOFTWARE\\cellAnalyst";
        private const string RegistryValueName = "Database";

        /// <summary>
        /// Album and parent ids of -1 stand for the root album, which has no record.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS Albums (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Type INTEGER, Annotation TEXT, SQLQuery TEXT, ParentId INTEGER);" +
            "CREATE TABLE IF NOT EXISTS AlbumLinks (AlbumId INTEGER, TargetId INTEGER, PRIMARY KEY (AlbumId, TargetId));" +
            "CREATE TABLE IF NOT EXISTS Images (Id INTEGER PRIMARY KEY AUTOINCREMENT, Source TEXT, Name TEXT, Annotation TEXT, AlbumId INTEGER);" +
            "CREATE TABLE IF NOT EXISTS ImageLinks (ImageId INTEGER, AlbumId INTEGER, PRIMARY KEY (ImageId, AlbumId));" +
            "CREATE TABLE IF NOT EXISTS Analyses (Id INTEGER PRIMARY KEY AUTOINCREMENT, ImageId INTEGER, Type INTEGER, Size INTEGER, Contrast INTEGER, Roundness INTEGER, Saliency INTEGER, LightObjects INTEGER, DarkObjects INTEGER, TimeStamp INTEGER);" +
            "CREATE TABLE IF NOT EXISTS Objects (AnalysisId INTEGER, Number INTEGER, Birth INTEGER, Dim INTEGER, Frame INTEGER, Integral INTEGER, Length INTEGER, TotalIntegral INTEGER, Death INTEGER, Curvature INTEGER, ContourCount INTEGER, Contour TEXT);" +
            "CREATE TABLE IF NOT EXISTS ImageVersions (PreviousImageId INTEGER, NewImageId INTEGER, Time INTEGER, Command INTEGER);";

        #endregion

        #region Current Database

        /// <summary>
        /// The current database file; null where none was opened. Setting null clears it.
        /// </summary>
        public static string DatabasePath
        {
            get { return GetSetting(RegistryValueName) as string; }
            set { SetSetting(RegistryValueName, value); }
        }

        /// <summary>
        /// A value kept beside the database path; null where none is stored.
        /// </summary>
        public static object GetSetting(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyName))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// Stores the value beside the database path; null deletes it.
        /// </summary>
        public static void SetSetting(string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyName))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        public static SqliteConnection OpenConnection()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + DatabasePath);
            connection.Open();
            return connection;
        }

        public static void CreateSchema()
        {
            Execute(Schema);
        }

        public static bool HasSchema()
        {
            return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = $0", "Albums")) == 1;
        }

        #endregion

        #region Commands

        /// <summary>
        /// A command whose values are bound to the parameters $0, $1, ... in order.
        /// </summary>
        public static SqliteCommand CreateCommand(SqliteConnection connection, string sql, params object[] values)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("$" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>
        /// Runs the statement and returns the row id of the last insert.
        /// </summary>
        public static long Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = OpenConnection())
            {
                CreateCommand(connection, sql, values).ExecuteNonQuery();
                return (long)CreateCommand(connection, "SELECT last_insert_rowid()").ExecuteScalar();
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (SqliteConnection connection = OpenConnection())
            {
                return CreateCommand(connection, sql, values).ExecuteScalar();
            }
        }

        public static List<T> Query<T>(string sql, Func<IDataRecord, T> read, params object[] values)
        {
            List<T> result = new List<T>();
            using (SqliteConnection connection = OpenConnection())
            using (SqliteDataReader reader = CreateCommand(connection, sql, values).ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(read(reader));
                }
            }
            return result;
        }

        #endregion
    }
}
