/*
 * Builds Sqlite3Session objects for the base SessionFactory, loading the SQLite ADO.NET assembly
 * once and passing it, together with the database file path, to each session.
 */
using Pelroza.Sessions;
using System.IO;
using System.Reflection;

namespace Pelroza.SessionFactories
{
    public class Sqlite3SessionFactory:SessionFactory
    {
        private Assembly asm;//System.Data.SQLite.dll程序集
        private string dbFilePath = "";//数据库文件路径

        private Sqlite3SessionFactory() { }

        internal Sqlite3SessionFactory(string assemblyFilePath,string dbFilePath)
        {
            // With no path given, System.Data.SQLite.dll is looked for beside the running assembly
            // and loaded with LoadFrom.
            if (assemblyFilePath == "" || assemblyFilePath == null)
            {
                assemblyFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "System.Data.SQLite.dll");
            }
            asm = Assembly.LoadFrom(assemblyFilePath);
            this.dbFilePath = dbFilePath;
        }

        protected override Session CreateSession()
        {
            return new Sqlite3Session(this, asm, dbFilePath);
        }
    }
}
