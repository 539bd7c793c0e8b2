/*
 * Builds the Configer each test runs on and sets Db.Current, which the access classes use. SQLite
 * gets a new temporary file per call; MySQL settings come from environment variables with
 * fallbacks.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelroza.Tests
{
    /// <summary>
    /// Opens the databases the tests run on; the XxxAccess classes take Db.Current.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Shared static state that every test overwrites, which is why test parallelization is
        /// turned off for the assembly.
        /// </summary>
        public static Configer Current;

        public static string OutputDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string NewFile()
        {
            return Path.Combine(Path.GetTempPath(), "pelroza-" + Guid.NewGuid().ToString("N") + ".db");
        }

        public static Configer Sqlite()
        {
            // The provider DLL is loaded from the test output folder.
            Current = Configer.CreateForSqlite(Path.Combine(OutputDir, "System.Data.SQLite.dll"), NewFile());
            return Current;
        }

        public static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            // An unset or empty variable falls back.
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        public static Configer Mysql()
        {
            Current = Configer.CreateForMysql(Path.Combine(OutputDir, "MySql.Data.dll"), Setting("PELROZA_MYSQL_HOST", "localhost"),
                Setting("PELROZA_MYSQL_DB", "pelroza_test"), Setting("PELROZA_MYSQL_USER", "pelroza"), Setting("PELROZA_MYSQL_PASSWORD", "pelroza"));
            return Current;
        }
    }
}
