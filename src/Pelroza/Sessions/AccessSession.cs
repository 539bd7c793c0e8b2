/*
 * Implements Session for Access through OLE DB, and every method returns a new provider object.
 * GetCommand and GetDataAdapter cast the given connection to OleDbConnection, so they expect one
 * made by GetConnection. Any other IDbConnection makes the cast throw InvalidCastException.
 */
using Pelroza.Mapping;
using System.Data;
using Pelroza.SessionFactories;
using System.Data.OleDb;

namespace Pelroza.Sessions
{
    /// <summary>
    /// 用于MicrosoftAccess数据库操作管理会话组件
    /// </summary>
    public class AccessSession : Session
    {
        private string cnstr = "";

        //防止实例化
        private AccessSession() { }

        internal AccessSession(AccessSessionFactory sessionFactory, string connectionString)
        {
            SessionFactory = sessionFactory;
            cnstr = connectionString;
        }

        /// <summary>
        /// 返回数据库连接对象
        /// </summary>
        /// <returns>IDbConnection数据库连接接口</returns>
        public override IDbConnection GetConnection()
        {
            // Each call opens nothing and returns a new, unopened connection.
            return new OleDbConnection(cnstr);
        }

        /// <summary>
        /// 根据所传参数返回数据库操作命令对象
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="icn">数据库连接接口</param>
        /// <returns>IDbCommand数据库命令接口</returns>
        public override IDbCommand GetCommand(string sql, IDbConnection icn)
        {
            return new OleDbCommand(sql, (OleDbConnection)icn);
        }

        /// <summary>
        /// 根据所传参数返回数据适配器对象
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="icn">数据库连接接口</param>
        /// <returns>IDataAdapter数据适配器接口</returns>
        public override IDbDataAdapter GetDataAdapter(string sql, IDbConnection icn)
        {
            return new OleDbDataAdapter(sql, (OleDbConnection)icn);
        }

        /// <summary>
        /// 根据所传参数返回数据库参数对象
        /// </summary>
        /// <param name="field">字段</param>
        /// <param name="value">参数值</param>
        /// <returns>IDataParameter参数接口</returns>
        public override IDataParameter GetParameter(Field field, object value)
        {
            // The parameter is named after the field's PropertyName. The OLE DB provider binds
            // parameters by position, so the order they are added in decides which value each
            // placeholder gets.
            return new OleDbParameter(field.PropertyName, value);
        }

    }
}
