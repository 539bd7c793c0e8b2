/*
 * Builds the SQL insert statement for one mapped business class. The constructor looks up the
 * class's Mapping and wraps it in a ValueSpecialList. ToSql walks the mapped fields, reads each
 * property from the business object, and for each field picks a value-special expression, a bound
 * parameter or an inlined literal. The parameters are collected alongside the SQL text and handed
 * back through the ref array.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Pelroza.DBControls
{
    public class Insertion
    {
        private Pelroza.Sessions.Session session = null;
        private SqlElements.ValueSpecialList valueSpecials;
        private string className = "";
        private Insertion() { }

        public Pelroza.Sessions.Session Session { get { return session; } }
        public string ClassName { get { return className; } }

        internal Insertion(Pelroza.Sessions.Session session, string className)
        {
            this.session = session;
            this.className = className;

            // The value specials are built from the same mapping that ToSql later reads, so their
            // property names refer to this class's fields.
            valueSpecials = new SqlElements.ValueSpecialList(this.session.SessionFactory.Configer.GetMap(this.className));
        }

        public Pelroza.DaoDialects.IDaoDialect Dialect
        {
            get
            {
                return session.SessionFactory.Configer.Dialect;
            }
        }

        public SqlElements.ValueSpecialList ValueSpecials { get { return valueSpecials; } }


        /// <summary>
        /// Columns come out in the key order of mapping.Fields, which is sorted by lower-cased
        /// property name. For example, Id (identity), Name = "a" and Age = 3 give the columns Age,
        /// Name, with 3 inlined and Name bound as a parameter. If every field is skipped, the
        /// statement still has empty column and value lists.
        /// </summary>
        public string ToSql(Business business, ref IDataParameter[] dataParamers)
        {
            List<IDataParameter> dataParameterList = new List<IDataParameter>();
            string fields = "";
            string values = "";

            Mapping.Mapping mapping = Session.SessionFactory.Configer.GetMap(className);

            Pelroza.DaoDialects.IDaoDialect dialect = session.SessionFactory.Configer.Dialect;

            foreach (KeyValuePair<string, Mapping.Field> pair in mapping.Fields)
            {
                string propertyName = pair.Value.PropertyName;

                // A field generated by a database identity is left out so the database fills it,
                // unless a value special supplies its value.
                if (pair.Value.IdGenerator != null && !valueSpecials.IsExist(pair.Value.PropertyName))
                {
                    Type genType = pair.Value.IdGenerator.GetType();
                    if (genType == typeof(Pelroza.Mapping.IdentityGenenator))
                        continue;
                }


                object pvalue = Mapping.TypeChecker.GetPropertyValue(business, pair.Value.PropertyName);

                // A null property is omitted entirely, so a value special on a property that is
                // currently null is not emitted either.
                if (pvalue != null)
                {
                    fields += "," + dialect.FieldFormat(pair.Value.FieldName);
                    Type valueType = pvalue.GetType();
                    if (valueSpecials.IsExist(propertyName))
                    {

                        values += "," + valueSpecials[propertyName].GetValueExpressionString(this);
                    }
                    else if (valueType == typeof(byte[]) || valueType == typeof(string))// BLOB field
                    {
                        // Strings and byte arrays are bound as parameters, and the placeholder is
                        // the dialect prefix followed by the property name.
                        dataParameterList.Add(session.GetParameter(pair.Value, pvalue));
                        values += ", " + Dialect.GetParamerterPrefix() + pair.Value.PropertyName;
                    }
                    else
                    {
                        // Any other type must pass IsSystemBaseType before it is inlined through
                        // ValueFormat; otherwise the whole statement fails.
                        if (!Pelroza.Mapping.TypeChecker.IsSystemBaseType(pvalue))
                            throw new Exception("Do not support type " + valueType.Name);
                        values += ", " + dialect.ValueFormat(pvalue);

                    }

                }
            }
            // Every piece was appended with a leading comma, so the first character is dropped.
            fields = fields == "" ? "" : fields.Substring(1);
            values = values == "" ? "" : values.Substring(1);

            string sql = "insert into " + dialect.TableFormat(mapping.TableName) + "(" + fields + ") values(" + values + ")";

            dataParamers = dataParameterList.ToArray();

            return sql;
        }
    }
}
