/*
 * Provides the SQL Server form of Session. Each GetConnection call returns a new SqlConnection
 * built from the stored connection string. The command and adapter factories require that
 * connection type. GetParameter maps a mapped field's type name to a SqlDbType and names the
 * parameter after the field's property name.
 */
using Pelroza.Mapping;
using Pelroza.SessionFactories;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Pelroza.Sessions
{
    public class MssqlSession : Session
    {
        private string cnstr = "";

        /// <summary>
        /// The private constructor leaves no public way to create a session without a factory and a
        /// connection string.
        /// </summary>
        private MssqlSession()
        { }

        internal MssqlSession(MssqlSessionFactory sessionFactory, string cnstr)
        {
            this.SessionFactory = sessionFactory;
            this.cnstr = cnstr;
        }

        /// <summary>
        /// The connection comes back unopened, and the caller opens and disposes it.
        /// </summary>
        public override IDbConnection GetConnection()
        {
            return new SqlConnection(cnstr);
        }

        /// <summary>
        /// The cast requires a SqlConnection, and any other IDbConnection type throws
        /// InvalidCastException.
        /// </summary>
        public override IDbCommand GetCommand(string sql, IDbConnection icn)
        {
            return new SqlCommand(sql, (SqlConnection)icn);
        }

        public override IDbDataAdapter GetDataAdapter(string sql, IDbConnection icn)
        {
            return new SqlDataAdapter(sql, (SqlConnection)icn);
        }

        /// <summary>
        /// The type name is lowercased first, so "NVarChar" and "nvarchar" select the same
        /// SqlDbType.
        /// </summary>
        public override IDataParameter GetParameter(Field field, object value)
        {
            SqlParameter para = null;
            
            switch (field.Type.ToLower())
            { 
                 case "uniqueidentifier":
                    para = new SqlParameter(field.PropertyName, SqlDbType.UniqueIdentifier);
                    break;
                case "bigint":
                    para = new SqlParameter(field.PropertyName, SqlDbType.BigInt);
                    break;
                case "int":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Int);
                    break;
                case "smallint":
                    para = new SqlParameter(field.PropertyName, SqlDbType.SmallInt);
                    break;
                case "tinyint":
                    para = new SqlParameter(field.PropertyName, SqlDbType.TinyInt);
                    break;
                case "image":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Image);
                    break;
                case "binary":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Binary);
                    break;
                case "sql_variant":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Variant);
                    break;
                case "timestamp":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Timestamp);
                    break;
                case "varbinary":
                    para = new SqlParameter(field.PropertyName, SqlDbType.VarBinary);
                    break;
                case "bit":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Bit);
                    break;
                case "char":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Char);
                    break;
                case "nchar":
                    para = new SqlParameter(field.PropertyName, SqlDbType.NChar);
                    break;
                case "ntext":
                    para = new SqlParameter(field.PropertyName, SqlDbType.NText);
                    break;
                case "nvarchar":
                    para = new SqlParameter(field.PropertyName, SqlDbType.NVarChar);
                    break;
                // sysname has no SqlDbType of its own, so it is sent as NVarChar.
                case "sysname":
                    para = new SqlParameter(field.PropertyName, SqlDbType.NVarChar);
                    break;
                case "text":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Text);
                    break;
                case "varchar":
                    para = new SqlParameter(field.PropertyName, SqlDbType.VarChar);
                    break;
                case "datetime":
                    para = new SqlParameter(field.PropertyName, SqlDbType.DateTime);
                    break;
                case "smalldatetime":
                    para = new SqlParameter(field.PropertyName, SqlDbType.SmallDateTime);
                    break;
                case "decimal":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Decimal);
                    break;
                case "money":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Money);
                    break;
                case "smallmoney":
                    para = new SqlParameter(field.PropertyName, SqlDbType.SmallMoney);
                    break;
                case "float":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Float);
                    break;
                case "real":
                    para = new SqlParameter(field.PropertyName, SqlDbType.Real);
                    break;
                case "numeric":
                    // null cannot convert to the SqlDbType enum, so this call binds to the (name,
                    // value) constructor and leaves the type to be inferred from the value
                    // assigned below. Unlisted type names fall to the default case and get the
                    // same treatment.
                    para = new SqlParameter(field.PropertyName, null);
                    break;
                default:
                    para = new SqlParameter(field.PropertyName, null);
                    break;
            }

            // The value is assigned after the type is chosen, so a parameter without a fixed type
            // takes its type from this value.
            para.Value = value;

            return para;
        }
    }
}
