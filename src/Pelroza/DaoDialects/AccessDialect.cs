/*
 * Turns a Criterion into SQL text for Microsoft Access. Table and field names go in square
 * brackets, and literals are written inline with quotes or '#' delimiters. Since the generated SQL
 * has no offset clause, paging is built from nested "top" queries. GetQuerySql reads the select,
 * from, where, group and order parts from the criterion's SqlQueryStruct and picks one of four
 * shapes: no paging, first page, reversed-sort paging when the map does not have exactly one
 * primary key, or "not in" paging on the single key. The remaining members supply pieces such as
 * aliases, LIKE patterns, the identity query and the parameter prefix.
 */
using Pelroza.DBControls;
using Pelroza.DBControls.SqlElements;
using Pelroza.DBControls.SqlElements.Expressions;
using Pelroza.Exceptions;
using Pelroza.Mapping;
using Pelroza.Properties;
using System;
using System.Linq;

namespace Pelroza.DaoDialects
{
    public class AccessDialect : IDaoDialect
    {
        public string TableFormat(string tableName)
        {
            return "[" +tableName + "]";
        }

        public string FieldFormat(string fieldName)
        {
            return "[" + fieldName + "]";
        }

        /// <summary>
        /// Writes a value as an inline SQL literal. A null becomes the bare word null. The listed
        /// numeric types are written unquoted, while any type not listed, such as byte or bool,
        /// falls to the last branch and is quoted as a string.
        /// </summary>
        public string ValueFormat(object value)
        {
            if (value == null)
            {
                return "null";
            }

            Type type = value.GetType();

            if (type == typeof(int)
                        || type == typeof(Int16)
                        || type == typeof(decimal)
                        || type == typeof(Int64)
                        || type == typeof(Double)
                     || type == typeof(Single))

            {
                // Invariant culture keeps '.' as the decimal separator whatever the thread culture
                // is, so 1.5m is written as 1.5 and never as 1,5.
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (type == typeof(DateTime))
            {
                // A DateTime that DataConverter.IsEmpty treats as empty becomes null instead of a
                // '#' literal.
                if (DataConverter.IsEmpty(value))
                {
                    return "null";
                }
                // The invariant culture writes month/day/year followed by the time, and Access
                // reads the text between '#' marks as a date.
                return "#" + Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) + "#";
            }
            else
            {
                string str = DataConverter.To<string>(value);
                // Each single quote is doubled so the text cannot end the literal early; for
                // example, it's becomes 'it''s'.
                str = "'" + str.Replace("'", "''") + "'";
                return str;
            }
        }

        /// <summary>
        /// Adds to three comma-led accumulators for each order of one criterion. The first gets the
        /// reversed direction over the original expression. The second gets a select item that
        /// aliases the expression as [tmp_order_colummnN]. The third gets that alias with the
        /// original direction. orderFlag is passed by ref and shared across calls, so aliases stay
        /// unique across the criterion and all its relations. The caller strips the leading comma.
        /// </summary>
        private void GetQuerySql_FormatCriterionOrders(Criterion criterion, ref int orderFlag, ref string newOrderSelectStr, ref string newOrdersStr,ref string combineOrderStr)
        {
            Order newOrder;

            string newOrderField;

            foreach (Order order in criterion.Orders)
            {
                // Only the ascending type becomes Desc, and every other type becomes Asc.
                newOrder = order.OrderType == Order.AscString ? Order.Desc(order.PropertyExpression) : Order.Asc(order.PropertyExpression);
                newOrdersStr += "," + newOrder.ToSql(criterion);

                newOrderField = "[tmp_order_colummn" + (orderFlag).ToString() + "]";
                orderFlag++;

                newOrderSelectStr += "," + order.PropertyExpression.GetPropertyExpression(criterion) + " as " + newOrderField;
                combineOrderStr += "," + newOrderField + " " + order.OrderType;
            }
        }

        /// <summary>
        /// create query sql base critria
        /// </summary>
        /// <param name="criterion">the critria use to create query sql</param>
        /// <returns>query sql</returns>
        public string GetQuerySql(Criterion criterion)
        {
            // Projections are filled before GetSqlQueryStruct is called, so the select list is
            // never empty when the criterion has none.
            if (criterion.Projections.Count == 0)
            {
                criterion.AddBusinessProjections();
            }

            SqlQueryStruct sqlStructs = criterion.GetSqlQueryStruct();
            PagingStruct pagingStruct = criterion.PagingStruct;

            //无分页
            if (pagingStruct == null)
            {
                // The group part is inserted even when empty, so the text can carry extra spaces,
                // which SQL ignores.
                return "select " + sqlStructs.Select + " from " + sqlStructs.From +
                    (sqlStructs.Where == "" ? "" : " where " + sqlStructs.Where)
                + " " + sqlStructs.Group + " "
                + (sqlStructs.Order == "" ? "" : " order by " + sqlStructs.Order);
            }

            // The first page skips nothing, so a single "top PageSize" query is enough.
            if (pagingStruct.CurrentPage == 1)
            {
                return "select top " + pagingStruct.PageSize.ToString() + " " + sqlStructs.Select
                    + " from " + sqlStructs.From +
                    (sqlStructs.Where == "" ? "" : " where " + sqlStructs.Where)
                     + " " + sqlStructs.Group + " "
                    + (sqlStructs.Order == "" ? "" : " order by " + sqlStructs.Order);
            }

            //多主键
            if (criterion.Map.PrimaryKeys.Count != 1)
            {
                string newOrderStr = "";
                string newOrderFieldStr = "";
                string combineOrderStr = "";

                int orderFlag = 0;

                // The branch for a map with zero or several primary keys pages by reversing the
                // sort. The inner query takes the top "rows" records in reversed order, which
                // places the requested page at its top. The outer query takes PageSize of those
                // and sorts them back by the alias columns. Example: TotalRecords 95, PageSize 10,
                // page 3 gives rows 75, so the inner query holds records 21 to 95 and the outer
                // query returns records 21 to 30.
                this.GetQuerySql_FormatCriterionOrders(criterion, ref orderFlag, ref newOrderFieldStr, ref newOrderStr, ref combineOrderStr);
              
                // Orders on related criteria take part too, and orderFlag keeps numbering their
                // aliases after the main criterion's aliases.
                foreach (Relation r in criterion.Relations)
                {
                    this.GetQuerySql_FormatCriterionOrders(r.Criterion, ref orderFlag, ref newOrderFieldStr, ref newOrderStr, ref combineOrderStr);
                }

                newOrderStr = newOrderStr != "" ? newOrderStr.Substring(1) : "";
                combineOrderStr = combineOrderStr != "" ? combineOrderStr.Substring(1) : "";

                // Reversed-sort paging cannot be built without at least one order, so a criterion
                // with none throws here.
                if (newOrderStr == "")
                {
                    throw new SqlException(Resources.SqlMicrosoftDBPagingErrorMsg);
                }

                // Counts the records from the first record of the requested page to the end, which
                // relies on TotalRecords being filled in before this call.
                Int64 rows = pagingStruct.TotalRecords - (pagingStruct.CurrentPage - 1) * pagingStruct.PageSize;

                string sqlStr = "select top " + pagingStruct.PageSize + " * from ";

                sqlStr += "(select top " + rows.ToString() + " " + sqlStructs.Select + newOrderFieldStr
                    + " from " + sqlStructs.From + (sqlStructs.Where == "" ? "" : " where " + sqlStructs.Where)
                         + " " + sqlStructs.Group
                    + "  order by " + newOrderStr + ") as [tmp]";
                // The outer query sorts by the alias columns because the original expressions are
                // not visible outside the derived table [tmp].
                sqlStr += " order by " + combineOrderStr;

                return sqlStr;
            }
            else//单主键
            {
                // With exactly one primary key, the query skips the keys of the first
                // (page-1)*PageSize rows. For PageSize 10 on page 3, the subquery selects the top
                // 20 keys and the outer query takes the top 10 of the rest.
                Field priField = criterion.Map.GetFirstPrimaryKey();

                // The key is qualified with the criterion's prefix so that it stays unambiguous
                // when the from part joins tables.
                string priFieldName = criterion.GetPrefix() + criterion.Dialect.FieldFormat(priField.FieldName);
                string groupStr = sqlStructs.Group == "" ? "" : " " + sqlStructs.Group;

                string sqlStr = string.Format("select top {0} {1} from {2}",
                    pagingStruct.PageSize.ToString(),
                    sqlStructs.Select,
                    sqlStructs.From);

                if (sqlStructs.Where == "")
                {
                    sqlStr += " where " + priFieldName + " not in ";
                }
                else
                {
                    sqlStr +=" where "+ sqlStructs.Where +" and "+ priFieldName + " not in ";
                }

                sqlStr += string.Format("( select top {0} {1} from {2}",
                    ((pagingStruct.CurrentPage - 1) * pagingStruct.PageSize).ToString(),
                    priFieldName,
                    sqlStructs.From);

                // The subquery repeats the filter, so the skipped keys come from the same filtered
                // set as the returned rows.
                if (sqlStructs.Where != "")
                {
                    sqlStr += " where " + sqlStructs.Where;
                }
                sqlStr += groupStr;

                // The same order is applied inside and outside so that the skipped rows and the
                // page follow one sequence. The group part is also added after the subquery's
                // closing parenthesis.
                if (sqlStructs.Order != "")
                {
                    sqlStr += " order by " + sqlStructs.Order + ")" + groupStr + " order by " + sqlStructs.Order;
                }
                else
                {
                    sqlStr += ")" + groupStr;
                }

                return sqlStr;
            }
        }

        /// <summary>
        /// create table with nick name sql
        /// </summary>
        /// <param name="tableName">table name</param>
        /// <param name="nickName">nick name</param>
        /// <returns></returns>
        public string TableWithNickName(string tableName, string nickName)
        {
            // The alias is bracketed like a table name and follows after a space, with no "as".
            return TableFormat(tableName) + " " + TableFormat(nickName);
        }

        /// <summary>
        /// LIKE speical processing
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="Mode">LikeExpressionMode</param>
        /// <returns></returns>
        public string LikeSearchMark(string value, LikeExpressionMode Mode)
        {
            // Rigth appends '%' to match values that start with the text, Left prepends it to
            // match values that end with it, and Both matches values containing the text. These
            // results go through ValueFormat and come back quoted with quotes doubled, while the
            // default case returns the text raw and unquoted.
            switch (Mode)
            {
                case LikeExpressionMode.Rigth:
                    return this.ValueFormat(value + "%");
                case LikeExpressionMode.Left:
                    return this.ValueFormat("%" + value);
                case LikeExpressionMode.Both:
                    return this.ValueFormat("%" + value + "%");
                default:
                    return value;
            }
        }

        /// <summary>
        /// insert with sequence only for oracle
        /// </summary>
        /// <param name="seqName"></param>
        /// <returns></returns>
        public string GetSequenceValueSql(Insertion insertion, string seqName)
        {
            // Sequences are not available in this dialect, so this always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// identity of the last insertion in this connection
        /// </summary>
        /// <returns></returns>
        public string GetIdentityValueSql(Insertion insertion, string fieldName)
        {
            // Both arguments are ignored, and the same query text is returned for every table;
            // @@identity reports the last identity on the connection, so it must run on the
            // insert's connection.
            return "select @@identity";
        }

        /// <summary>
        /// get paramerter char marking
        /// </summary>
        /// <returns></returns>
        public string GetParamerterPrefix()
        {
            // Parameter names in commands for this dialect start with "@".
            return "@";
        }
    }
}
