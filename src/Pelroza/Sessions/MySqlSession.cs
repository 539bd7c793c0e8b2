/*
 * Session for MySQL that creates every ADO.NET object by type name from the assembly its factory
 * loaded, so the library needs no compile-time reference to the MySQL connector. The base Session
 * calls these methods for connections, commands, adapters and parameters. The connection values
 * come from the factory's four-element array.
 */
using Pelroza.DBControls;
using Pelroza.DBControls.SqlElements;
using Pelroza.Mapping;
using Pelroza.SessionFactories;
using System;
using System.Data;
using System.Reflection;

namespace Pelroza.Sessions
{
    public class MySqlSession:Session
    {
        private Assembly mySqlAdoAssembly = null;
        private MySqlSession() { }
        private string[] cnStringArr = null;
        internal MySqlSession(MySqlSessionFactory sessionFactory,
            Assembly mySqlAdoAssembly,string[] cnStringArr)
        {
            this.SessionFactory = sessionFactory;
            this.mySqlAdoAssembly = mySqlAdoAssembly;
            this.cnStringArr = cnStringArr;
        }

        public override IDbConnection GetConnection()
        {
            // The connection-string builder is filled through reflection with Server, Database,
            // UserID and Password from array slots 0 to 3, and its ToString output becomes the
            // connection string.
            object connectionStringBuilder = mySqlAdoAssembly.CreateInstance(@"MySql.Data.MySqlClient.MySqlConnectionStringBuilder");
            Type builderType = connectionStringBuilder.GetType();
            builderType.GetProperty("Server").SetValue(
                connectionStringBuilder, cnStringArr[0],null);
            builderType.GetProperty("Database").SetValue(
                connectionStringBuilder, cnStringArr[1], null);
            builderType.GetProperty("UserID").SetValue(
                connectionStringBuilder, cnStringArr[2], null);
            builderType.GetProperty("Password").SetValue(
                connectionStringBuilder, cnStringArr[3], null);

            // Passing an argument array makes CreateInstance pick the constructor whose parameters
            // match, here the one taking a connection string. Each call returns a new, unopened
            // connection.
            return (IDbConnection)mySqlAdoAssembly.CreateInstance(@"MySql.Data.MySqlClient.MySqlConnection",
                false, BindingFlags.CreateInstance, null,
                new object[] { connectionStringBuilder.ToString() }, null, null);
        }

        public override IDbCommand GetCommand(string sql, IDbConnection icn)
        {
            return (IDbCommand)mySqlAdoAssembly.CreateInstance(@"MySql.Data.MySqlClient.MySqlCommand",
                false, BindingFlags.CreateInstance, null,
                new object[] { sql, icn }, null, null);
        }

        public override IDbDataAdapter GetDataAdapter(string sql, IDbConnection icn)
        {
            return (IDbDataAdapter)mySqlAdoAssembly.CreateInstance(@"MySql.Data.MySqlClient.MySqlDataAdapter",
                false, BindingFlags.CreateInstance, null,
                new object[] { sql, icn }, null, null);
        }

        public override IDataParameter GetParameter(Field field, object value)
        {
            // The parameter is named with a `?` prefix plus the property name, so SQL run with it
            // must use the same `?Name` placeholder.
            return (IDataParameter)mySqlAdoAssembly.CreateInstance(@"MySql.Data.MySqlClient.MySqlParameter",
                false, BindingFlags.CreateInstance, null,
                new object[] { "?" + field.PropertyName, value }, null, null);
        }
    }
}
