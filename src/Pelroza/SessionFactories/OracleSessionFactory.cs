/*
 * Keeps the Oracle data source, user and password, and on each CreateSession builds a new
 * OracleConnectionStringBuilder from them and gives it to a new OracleSession.
 */
using Pelroza.Exceptions;
using Pelroza.Properties;
using System.Data.OleDb;
using Pelroza.Sessions;
using System.Data.Odbc;
using System.Data.OracleClient;

namespace Pelroza.SessionFactories
{
    /// <summary>
    /// Oracle数据库操作管理会话工厂
    /// </summary>
    public class OracleSessionFactory : SessionFactory
    {
        #region Fields

        private string dataSource = "";
        private string user = "";
        private string password = "";

        #endregion

        #region Initializes

        internal OracleSessionFactory(string DataSource, string UserID, string Password)
        {
            this.dataSource = DataSource;
            this.user = UserID;
            this.password = Password;
        }

        #endregion

        protected override Session CreateSession()
        {
            // The builder sets each value as a separate connection-string key, so no connection
            // string is assembled by hand here.
            OracleConnectionStringBuilder connectionStringBuilder = new OracleConnectionStringBuilder();
            connectionStringBuilder.DataSource = dataSource;
            connectionStringBuilder.UserID = user;
            connectionStringBuilder.Password = password;

            return new OracleSession(this, connectionStringBuilder);
        }
    }
}
