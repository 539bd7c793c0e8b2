using System.Data.SqlClient;

namespace Pelroza.SessionFactories
{
    public class MssqlSessionFactory: SessionFactory
    {
        private SqlConnectionStringBuilder cnstr = new SqlConnectionStringBuilder();

        internal MssqlSessionFactory(string dataSource,string db, bool isIntegratedSecurity, string uid,string pwd)
        {
            this.cnstr.DataSource = dataSource;
            this.cnstr.InitialCatalog = db;
            if (isIntegratedSecurity)
            {
                this.cnstr.IntegratedSecurity = isIntegratedSecurity;
            }
            else
            {
                this.cnstr.UserID = uid;
                this.cnstr.Password = pwd;
            }
        }
       
        protected override Sessions.Session CreateSession()
        {
            return new Sessions.MssqlSession(this, this.cnstr.ToString());
        }        
    }
}
