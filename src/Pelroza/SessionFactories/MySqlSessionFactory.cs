/*
 * Builds MySqlSession objects for the base SessionFactory, loading the MySQL ADO.NET assembly once
 * and handing that assembly and the connection values to each session.
 */
using Pelroza.Sessions;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;

namespace Pelroza.SessionFactories
{
    public class MySqlSessionFactory:SessionFactory
    {
        private Assembly asm;
        private string[] cnStringArr = null;

        internal MySqlSessionFactory(string assemblyFilePath,string host, string db, string uid, string pwd)
        {
            // With no path given, MySql.Data.dll is looked for beside the running assembly.
            if (assemblyFilePath == "" || assemblyFilePath == null)
            {
                assemblyFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MySql.Data.dll");
            }
            asm = Assembly.LoadFile(assemblyFilePath);
            // MySqlSession reads these by index: 0 host, 1 database, 2 user, 3 password.
            cnStringArr = new string[] { host, db, uid, pwd };
        }

        protected override Session CreateSession()
        {
            return new MySqlSession(this, asm, cnStringArr);
        }
    }
}
