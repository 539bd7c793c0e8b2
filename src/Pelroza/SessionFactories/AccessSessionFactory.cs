/*
 * Builds an OLE DB connection string for an Access database file once, at construction, and gives
 * it to a new AccessSession on each CreateSession call.
 */
using System;
using Pelroza.Exceptions;
using Pelroza.Properties;
using System.Data.OleDb;
using Pelroza.Sessions;
using System.Data.Odbc;

namespace Pelroza.SessionFactories
{
    /// <summary>
    /// MicrosoftAccess数据库操作管理会话工厂
    /// </summary>
    public class AccessSessionFactory : SessionFactory
    {

        #region Fields
        private string connectionString = "";
        #endregion

        #region Initializes

        //防止实例化
        private AccessSessionFactory() { }

        internal AccessSessionFactory(Configer configer, string filePath,string password)
        {
            connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";";
            // The password clause is added only when the password is neither null nor only
            // whitespace, so an unprotected file gets just the provider and the data source.
            if (password != null && password.Trim() != "")
            {
                connectionString += "Jet OLEDB:Database Password="+password+";";
            }
        }
        #endregion

        protected override Session CreateSession()
        {
            return new AccessSession(this, connectionString);
        }
    }
}
