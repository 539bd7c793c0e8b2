/*
 * Builds a SQL Server connection string once in the constructor and passes its text to every
 * MssqlSession it creates.
 */
using System.Data.SqlClient;

namespace Pelroza.SessionFactories
{
    public class MssqlSessionFactory: SessionFactory
    {
        private SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();

        internal MssqlSessionFactory(string dataSource,string db, bool isIntegratedSecurity, string uid,string pwd)
        {
            this.connectionStringBuilder.DataSource = dataSource;
            this.connectionStringBuilder.InitialCatalog = db;
            // With integrated security, no user ID or password is set; otherwise the connection
            // logs in with the given SQL login and password.
            if (isIntegratedSecurity)
            {
                this.connectionStringBuilder.IntegratedSecurity = isIntegratedSecurity;
            }
            else
            {
                this.connectionStringBuilder.UserID = uid;
                this.connectionStringBuilder.Password = pwd;
            }
        }
       
        protected override Sessions.Session CreateSession()
        {
            return new Sessions.MssqlSession(this, this.connectionStringBuilder.ToString());
        }        
    }
}
