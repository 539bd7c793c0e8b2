/*
 * Provides the Oracle form of Session over System.Data.OracleClient. GetConnection builds a new
 * OracleConnection from the stored builder's text on every call. Commands and adapters require
 * that connection type. GetParameter maps the mapped type name to an OracleType and names the
 * parameter after the property name.
 */
using Pelroza.Mapping;
using Pelroza.SessionFactories;
using System;
using System.Data;
using System.Data.OracleClient;

namespace Pelroza.Sessions
{
    public class OracleSession : Session
    {

        private OracleConnectionStringBuilder connectionStringBuilder;

        private OracleSession()
        { }

        internal OracleSession(OracleSessionFactory sessionFactory, OracleConnectionStringBuilder connectionStringBuilder)
        {
            this.SessionFactory = sessionFactory;
            this.connectionStringBuilder = connectionStringBuilder;
        }

        /// <summary>
        /// The connection comes back unopened, and its string is read from the builder at the time
        /// of each call.
        /// </summary>
        public override IDbConnection GetConnection()
        {
            return new OracleConnection(connectionStringBuilder.ToString());
        }

        public override IDbCommand GetCommand(string sql, IDbConnection icn)
        {
            // The cast requires an OracleConnection, and any other IDbConnection type throws
            // InvalidCastException.
            return new OracleCommand(sql, (OracleConnection)icn);
        }

        public override IDbDataAdapter GetDataAdapter(string sql, IDbConnection icn)
        {
            return new OracleDataAdapter(sql, (OracleConnection)icn);
        }

        public override IDataParameter GetParameter(Field field, object value)
        {
            OracleParameter para = null;

            // The type name is lowercased, so both spellings of each string type, with or without
            // the 2 suffix, map to the same OracleType, and date maps to DateTime.
            switch (field.Type.ToLower())
            { 
                case "nvarchar":
                case "nvarchar2":
                    para = new OracleParameter(field.PropertyName, OracleType.NVarChar);
                    break;
                case "varchar":
                case "varchar2":
                    para = new OracleParameter(field.PropertyName, OracleType.VarChar);
                    break;
                case "number":
                    para = new OracleParameter(field.PropertyName, OracleType.Number);
                    break;
                case "date":
                    para = new OracleParameter(field.PropertyName, OracleType.DateTime);
                    break;
                case "timestamp":
                    para = new OracleParameter(field.PropertyName, OracleType.Timestamp);
                    break;
                case "char":
                    para = new OracleParameter(field.PropertyName, OracleType.Char);
                    break;
                case "clob":
                    para = new OracleParameter(field.PropertyName, OracleType.Clob);
                    break;
                case "blob":
                    para = new OracleParameter(field.PropertyName, OracleType.Blob);
                    break;                
                default:
                    // null binds to the (name, value) constructor, so any unlisted type name
                    // leaves the type to be inferred from the value assigned below.
                    para = new OracleParameter(field.PropertyName, null);
                    break;
            }

            para.Value = value;

            return para;
        }
    }
}
