/*
 * Builds SQL update statements for one mapped business class. Two modes exist: one diffs a
 * business object's properties against its loaded field values, and the other uses only the
 * registered value specials. Both modes share the mapping's dialect and a ValueSpecialList, and
 * both append a where clause from a Criterion. The Criterion is created per class when the object
 * is built and can be replaced with SetCriterion. Parameters for string and byte-array values are
 * collected and returned through a ref array next to the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Pelroza.DBControls
{
    public class Updation
    {
        private Pelroza.Sessions.Session session = null;
        public Pelroza.Sessions.Session Session { get { return session; } }
        private string className = "";
        public string ClassName { get { return className; } }

        private SqlElements.ValueSpecialList valueSpecials;
        /// <summary>
        /// Supplies the where clause; while it is null the update has no where clause at all.
        /// </summary>
        private Criterion criterion;

        internal Updation(Pelroza.Sessions.Session session, string className)
        {
            this.session = session;
            this.className = className;
            valueSpecials = new SqlElements.ValueSpecialList(this.session.SessionFactory.Configer.GetMap(this.className));
            // The default criterion comes from the session for this class name, so an update
            // starts out scoped by that criterion's conditions.
            criterion = this.session.CreateCriterion(this.className);
        }

        public SqlElements.ValueSpecialList ValueSpecials { get { return valueSpecials; } }

        public Pelroza.DaoDialects.IDaoDialect Dialect
        {
            get
            {
                return session.SessionFactory.Configer.Dialect;
            }
        }

        public Criterion Criterion { get { return criterion; } }
        /// <summary>
        /// Replaces the criterion used by both ToSql overloads; passing null drops the where
        /// clause.
        /// </summary>
        internal void SetCriterion(Criterion criterion)
        {
            this.criterion = criterion;
        }

        private string getValueExpression(string propertyName, object value)
        {
            if (valueSpecials.IsExist(propertyName))
                return valueSpecials[propertyName].GetValueExpressionString(this);
            else
                return Dialect.ValueFormat(value);
        }

        /// <summary>
        /// A property counts as changed unless its lower-cased column name is present in the
        /// business's DataFieldValues and the stored value, converted to the property's runtime
        /// type, equals it. Byte arrays always count as changed, and so does a column with no
        /// stored value.
        /// </summary>
        private bool hasChanged(Business biz, string fieldName, object pvalue)
        {
            if (biz.DataFieldValues.ContainsKey(fieldName.ToLower()))
            {
                if (pvalue.GetType() == typeof(byte[]))// BLOB field
                    return true;
                else
                {
                    if (pvalue.Equals(Mapping.DataConverter.To(pvalue.GetType(),biz[fieldName.ToLower()])))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Emits one assignment for each non-key field that has a value special or a changed
        /// non-null value, in sorted property-name order. If nothing qualifies it returns an empty
        /// string and leaves the caller's parameter array as it was.
        /// </summary>
        public string ToSql(Business business,ref IDataParameter[] dataParameters)
        {
            List<IDataParameter> parameterList = new List<IDataParameter>();

            Configer configer = session.SessionFactory.Configer;
            Mapping.Mapping mapping = configer.GetMap(className);
            DaoDialects.IDaoDialect dialect = configer.Dialect;
            string sql = "";

            foreach (KeyValuePair<string, Mapping.Field> pair in mapping.Fields)
            {
                string propertyName = pair.Value.PropertyName;
                Mapping.Field field = pair.Value;

                object pvalue = Mapping.TypeChecker.GetPropertyValue(business, propertyName);
                // Primary-key properties are never assigned, so they stay available to identify
                // the row.
                if (!mapping.IsPrimaryKeyExist(propertyName))
                {
                    // A null property is skipped unless a value special supplies its value.
                    if (pvalue == null && !valueSpecials.IsExist(propertyName))
                        continue;
                    string valueExpression = "";
                    Type valueType = pvalue == null ? null : pvalue.GetType();

                    if (valueSpecials.IsExist(propertyName))
                    {
                        SqlElements.ValueSpecial vs = valueSpecials[propertyName];
                        // The value special's own ValueExpression is checked here, not the
                        // property value: strings and byte arrays are bound as parameters named by
                        // the dialect prefix plus the property name.
                        if (vs.ValueExpression.GetType() == typeof(byte[])
                            || vs.ValueExpression.GetType() == typeof(string))
                        {
                            valueExpression = dialect.GetParamerterPrefix() + vs.PropertyName;
                            parameterList.Add(session.GetParameter(
                                mapping.GetField(vs.PropertyName),
                                vs.ValueExpression));
                        }
                        else
                        {
                            valueExpression = vs.GetValueExpressionString(this);
                            // An expression that is just the formatted column name would set the
                            // column to itself, so it is skipped.
                            if (valueExpression == Dialect.FieldFormat(field.FieldName))
                                continue;
                        }
                        
                        
                    }
                    else
                    {
                        if (valueType == typeof(byte[]) || valueType == typeof(string))// BLOB field or string
                        {
                            // Strings and byte arrays are bound as parameters only when hasChanged
                            // reports a difference; since byte arrays always count as changed,
                            // they are always sent.
                            if (!hasChanged(business, field.FieldName, pvalue))
                                continue;
                            parameterList.Add(session.GetParameter(pair.Value, pvalue));
                            valueExpression = Dialect.GetParamerterPrefix() + pair.Value.PropertyName;
                        }
                        else
                        {
                            // Other values must be system base types to be inlined through
                            // ValueFormat; anything else fails the whole statement.
                            if (!Mapping.TypeChecker.IsSystemBaseType(pvalue))
                                throw new Exception("Do not support type " + valueType.Name);

                            // An unchanged scalar is left out, so an object whose loaded values
                            // all match yields no statement.
                            if (!hasChanged(business, field.FieldName, pvalue))
                                continue;
                            valueExpression = Dialect.ValueFormat(pvalue);
                        }

                    }


                    sql += "," + dialect.FieldFormat(field.FieldName) + " = " + valueExpression;
                }

            }

            sql = sql == "" ? "" : sql.Substring(1);

            // The empty string tells the caller there is nothing to update, and it is returned
            // before any where clause is added.
            if (sql == "") return "";

            sql = "update " + dialect.TableFormat(mapping.TableName) + " set " + sql;

            dataParameters = parameterList.ToArray();

            /////////////// where
            if (criterion != null)
            {
                // An empty where section from the criterion adds no where keyword, so the update
                // then applies to every row of the table.
                string criterionString = criterion.GetWhereSection();
                sql += criterionString == "" ? "" : " where " + criterionString;
            }

            return sql;
        }

        /// <summary>
        /// generate sql statement from valuespecial only
        /// </summary>
        /// <returns></returns>
        public string ToSql(ref IDataParameter[] parameters)
        {
            // Emits one assignment for each registered value special, in the list's order and
            // regardless of primary-key status, without reading any business object. Each property
            // name must resolve through GetField, or a MappingException is thrown.
            Configer configer = session.SessionFactory.Configer;
            Mapping.Mapping mapping = configer.GetMap(className);
            DaoDialects.IDaoDialect dialect = configer.Dialect;
            string sql = "";

            // value specials
            List<IDataParameter> parameterList = new List<IDataParameter>();
            foreach (KeyValuePair<string, SqlElements.ValueSpecial> pair in valueSpecials.List)
            {
                SqlElements.ValueSpecial vs = pair.Value;

                // As in the other overload, string and byte-array expressions are bound as
                // parameters instead of being inlined.
                if (vs.ValueExpression.GetType() == typeof(byte[]) ||
                    vs.ValueExpression.GetType() == typeof(string))
                {
                    sql += "," + dialect.FieldFormat(mapping.GetField(vs.PropertyName).FieldName) + " = " +
                        dialect.GetParamerterPrefix()
                        + vs.PropertyName;

                    parameterList.Add(session.GetParameter(mapping.GetField(vs.PropertyName), vs.ValueExpression));
                }
                else
                {
                    sql += "," + dialect.FieldFormat(mapping.GetField(vs.PropertyName).FieldName) + " = " +
                    vs.GetValueExpressionString(this);
                }
            }

            sql = sql == "" ? "" : sql.Substring(1);

            // When no value specials are registered it returns an empty string before the
            // parameter array is assigned.
            if (sql == "") return "";

            sql = "update " + dialect.TableFormat(mapping.TableName) + " set " + sql;




            /////////////// where
            if (criterion != null)
            {
                string criterionString = criterion.GetWhereSection();
                sql += criterionString == "" ? "" : " where " + criterionString;
            }

            parameters = parameterList.ToArray();

            return sql;
        }
    }
}
