/*
 * Supplies the SQLite versions of the Session factory methods for connections, commands, data
 * adapters and parameters. It builds the System.Data.SQLite types by full name from an assembly
 * that Sqlite3SessionFactory passes in, and returns them through the System.Data interfaces.
 */
using System.Data;
using Pelroza.Mapping;
using System.Reflection;
using Pelroza.SessionFactories;
using Pelroza.DaoDialects;


namespace Pelroza.Sessions
{
    /// <summary>
    /// Sqlite数据库会话
    /// </summary>
    public class Sqlite3Session : Session
    {
        private Assembly asm;
        private string cnStr = "";

        //防止实例化
        private Sqlite3Session() { }

        internal Sqlite3Session(Sqlite3SessionFactory sessionFactory, Assembly asm, string dbFilePath)
        {
            this.SessionFactory = sessionFactory;
            this.asm = asm;
            // The connection string carries only the data source, and every connection from
            // GetConnection uses it.
            cnStr = "Data Source = " + dbFilePath;
        }

        public override IDbConnection GetConnection()
        {
            // CreateInstance picks the constructor that matches the argument array, here the one
            // that takes a connection string. Each call returns a new connection object.
            return (IDbConnection)asm.CreateInstance("System.Data.SQLite.SQLiteConnection", false, BindingFlags.CreateInstance, null, new object[] { cnStr }, null, null);
        }

        public override IDbCommand GetCommand(string sql, IDbConnection icn)
        {
            return (IDbCommand)asm.CreateInstance("System.Data.SQLite.SQLiteCommand", false, BindingFlags.CreateInstance, null, new object[2] { sql, icn }, null, null);
        }

        public override IDbDataAdapter GetDataAdapter(string sql, IDbConnection icn)
        {
            return (IDbDataAdapter)asm.CreateInstance("System.Data.SQLite.SQLiteDataAdapter", false, BindingFlags.CreateInstance, null, new object[2] { sql, icn }, null, null);
        }

        public override IDataParameter GetParameter(Field field, object value)
        {
            // The parameter is named after the field's PropertyName, so SQL placeholders must use
            // that same name. Its value is assigned separately on the next line.
            IDataParameter param = ((IDataParameter)(asm.CreateInstance("System.Data.SQLite.SQLiteParameter", false, BindingFlags.CreateInstance, null, new object[1] { field.PropertyName }, null, null)));
            param.Value = value;
            return param;
        }

    }


}
