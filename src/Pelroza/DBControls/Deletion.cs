/*
 * Builds a SQL DELETE statement for one mapped class. The constructor creates a criterion for the
 * class from the session, and callers add conditions to it. ToSql reads the dialect and table
 * mapping from the session factory's configuration, then joins the formatted table name with the
 * criterion's where section.
 */
using System;

namespace Pelroza.DBControls
{
    public class Deletion
    {
        private Pelroza.Sessions.Session session = null;
        private string className = "";
        private Criterion criterion;

        public Pelroza.Sessions.Session Session { get { return session; } }
        public string ClassName { get { return className; } }
        public Criterion Criterion { get { return criterion; } }


        private Deletion() { }

        internal Deletion(Pelroza.Sessions.Session session, string className)
        {
            this.session = session;
            this.className = className;
            criterion = session.CreateCriterion(this.className);
        }

        public string ToSql()
        {
            Pelroza.Configer configer =  session.SessionFactory.Configer;
            Pelroza.DaoDialects.IDaoDialect dialect =  configer.Dialect;
            Pelroza.Mapping.Mapping mapping = configer.GetMap(className);


            string criterionString = criterion.GetWhereSection();

            // With no conditions, the result would end in a bare "where", so an empty section
            // stops the build with an exception.
            if(criterionString == "")
                throw new Exception("delete error, no conditions!");

            string sql = "delete from " + dialect.TableFormat(mapping.TableName) + " where " + criterionString;

            return sql;
        }
    }
}
