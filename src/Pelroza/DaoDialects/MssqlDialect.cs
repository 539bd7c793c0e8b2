/*
 * Produces SQL Server flavoured SQL for the framework's query objects: identifiers go in square
 * brackets, values become quoted literals, and paged queries are built from TOP. Paging takes one
 * of two forms. With exactly one primary key it excludes the earlier rows' keys through a NOT IN
 * subquery. Otherwise it nests a reverse-ordered TOP inside a forward-ordered TOP, which needs at
 * least one order. Identity values come from @@identity, sequences are not supported, and
 * parameters use the @ prefix.
 */
using System;
using Pelroza.DBControls;
using Pelroza.Exceptions;
using Pelroza.Mapping;
using Pelroza.Properties;
using Pelroza.DBControls.SqlElements;
using Pelroza.DBControls.SqlElements.Expressions;

namespace Pelroza.DaoDialects
{
    /// <summary>
    /// Mssql数据库方言
    /// </summary>
    public class MssqlDialect : IDaoDialect
    {

        #region Format

        /// <summary>
        /// 表名语句格式化
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>格式化后的字符串</returns>
        public string TableFormat(string tableName)
        {
            return "[" + tableName + "]";
        }

        /// <summary>
        /// 字段名语句格式化
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <returns>格式化后的字符串</returns>
        public string FieldFormat(string fieldName)
        {
            return "[" + fieldName + "]";
        }

        /// <summary>
        /// 值语句格式化
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>格式化后的字符串</returns>
        public string ValueFormat(object value)
        {
            // A null reference gives "NULL", while a DateTime that DataConverter.IsEmpty treats as
            // empty gives "null"; both are unquoted.
            if (value == null)
            {
                return "NULL";
            }

            if (value.GetType() == typeof(DateTime) && DataConverter.IsEmpty(value))
            {
                return "null";
            }
            
            // Invariant culture keeps numbers with a '.' decimal point whatever the thread culture
            // is. Single quotes are doubled, so O'Brien becomes 'O''Brien'. A non-empty DateTime
            // takes the invariant general format, month first.
            string str = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            str = "'" + str.Replace("'", "''") + "'";
            return str;
        }

        #endregion

        #region GetQuerySql
        /// <summary>
        /// For each order, appends three pieces, each starting with a comma for the caller to
        /// strip. It adds the order with its direction reversed, adds the ordered expression to the
        /// select list under the alias [tmp_order_colummnN], and adds that alias with the original
        /// direction. orderFlag is shared across calls so aliases stay unique, for example "Name
        /// asc" at flag 0 yields ",[tmp_order_colummn0] asc" and bumps the flag to 1.
        /// </summary>
        private void GetQuerySql_FormatCriterionOrders(Criterion criterion, ref int orderFlag, ref string newOrderSelectStr, ref string newOrdersStr, ref string combineOrderStr)
        {
            foreach (Order order in criterion.Orders)
            {
                // Anything other than the ascending string counts as descending and is flipped to
                // ascending.
                Order newOrder = order.OrderType == Order.AscString ? Order.Desc(order.PropertyExpression) : Order.Asc(order.PropertyExpression);
                newOrdersStr += "," + newOrder.ToSql(criterion);
                string newOrderPropertyAlias = "[tmp_order_colummn" + orderFlag.ToString() + "]";
                orderFlag++;
                newOrderSelectStr += "," + order.PropertyExpression.GetPropertyExpression(criterion) + " as " + newOrderPropertyAlias;
                combineOrderStr += "," + newOrderPropertyAlias + " " + order.OrderType;
            }
        }

        /// <summary>
        /// 取得指定标准的查询语句（Mssql数据库格式）
        /// </summary>
        /// <param name="criterion">查询标准</param>
        /// <returns>查询语句</returns>
        public string GetQuerySql(Criterion criterion)
        {
            SqlQueryStruct sqlQueryStruct = criterion.GetSqlQueryStruct();
            PagingStruct paging = criterion.PagingStruct;
            if (paging == null)
            {
                // Without paging the parts are joined directly, and the group clause is always
                // inserted, even when empty.
                return "select " + sqlQueryStruct.Select + 
                    " from " + sqlQueryStruct.From +
                    (sqlQueryStruct.Where != "" ? " where " + sqlQueryStruct.Where : "") + 
                    " " + sqlQueryStruct.Group + " " +
                    (sqlQueryStruct.Order != "" ? " order by " + sqlQueryStruct.Order : "");
            }
            else
            {
                // The nested-TOP form handles a composite key and a table with no key.
                if (criterion.Map.PrimaryKeys.Count != 1)
                {
                    string orderStr = "";
                    string newOrderSelectStr = "";
                    string combineOrderByStr = "";
                    int orderFlag = 0;
                    GetQuerySql_FormatCriterionOrders(criterion, ref orderFlag, ref newOrderSelectStr, ref orderStr, ref combineOrderByStr);
                    // Orders on related criteria are added after the main criterion's, so they
                    // rank lower in the sort.
                    foreach (Relation relation in criterion.Relations)
                    {
                        GetQuerySql_FormatCriterionOrders(relation.Criterion, ref orderFlag, ref newOrderSelectStr, ref orderStr, ref combineOrderByStr);
                    }
                    
                    orderStr = orderStr != "" ? orderStr.Substring(1) : "";
                    combineOrderByStr = combineOrderByStr != "" ? combineOrderByStr.Substring(1) : "";
                    if (orderStr == "")
                    {
                        // Without an order the reversed inner TOP has nothing to reverse, so
                        // paging is refused.
                        throw new SqlException(Resources.SqlMicrosoftDBPagingErrorMsg);
                    }

                    // Rows from the current page to the end. With 25 total, page size 10 and page
                    // 2, this is 25 - 10 = 15. The inner query takes those 15 in reverse order,
                    // rows 11 to 25. The outer query sorts them forward by the aliases and takes
                    // 10, rows 11 to 20. On page 3 it is 5, and the outer TOP returns the last 5
                    // rows. The result depends on TotalRecords being filled in.
                    long selectFirstRecord = paging.TotalRecords - (paging.CurrentPage - 1) * paging.PageSize;
                    string sql = "select top " + paging.PageSize + " * from "
                        + "(select top " + selectFirstRecord + " " + sqlQueryStruct.Select + newOrderSelectStr + " from "
                        + sqlQueryStruct.From + (sqlQueryStruct.Where == "" ? "" : " where " + sqlQueryStruct.Where) + " "
                        + sqlQueryStruct.Group + "  order by " + orderStr + ") as [tmp]";
                    // The outer query can sort only by the aliased columns of the derived table,
                    // and because it selects *, those tmp_order columns also appear in the result
                    // rows.
                    sql += " order by " + combineOrderByStr;

                    return sql;
                }
                else
                {
                    Field pkField = criterion.Map.GetFirstPrimaryKey();
                    // The key is qualified with the criterion's prefix and quoted by the
                    // criterion's own dialect.
                    string pkName = criterion.GetPrefix() + criterion.Dialect.FieldFormat(pkField.FieldName);
                    string groupStr = sqlQueryStruct.Group == "" ? "" : " " + sqlQueryStruct.Group;

                    string sql = String.Format("select top {0} {1} from {2}", paging.PageSize.ToString(), sqlQueryStruct.Select, sqlQueryStruct.From);
                    if (sqlQueryStruct.Where == "")
                    {
                        sql += " where " + pkName + " not in ";
                    }
                    else
                    {
                        sql += " where " + sqlQueryStruct.Where + " and " + pkName + " not in ";
                    }
                    // The subquery picks the keys of every earlier page, for example page 3 with
                    // size 10 gives "top 20". On page 1 this is "top 0", which excludes nothing.
                    sql += string.Format("( select top {0} {1} from {2}", ((paging.CurrentPage - 1) * paging.PageSize).ToString(), pkName, sqlQueryStruct.From);

                    if (sqlQueryStruct.Where != "")
                    {
                        sql += " where " + sqlQueryStruct.Where;
                    }
                    sql += " " + sqlQueryStruct.Group + " ";

                    if (sqlQueryStruct.Order != "")
                    {
                        // The same order runs inside and outside, so the excluded keys and the
                        // returned page follow one sequence, and the group clause is repeated
                        // after the parenthesis for the outer query.
                        sql += " order by " + sqlQueryStruct.Order + ")" + groupStr + " order by " + sqlQueryStruct.Order;
                    }
                    else
                    {
                        // Without an order, the rows the subquery's TOP picks are left to the
                        // database.
                        sql += ")" + groupStr;
                    }

                    return sql;
                }
            }
        }

        #endregion

        #region TableWithNickName

        /// <summary>
        /// 依表名和别名返回带有别名的表名字符串
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="nickName">别名</param>
        /// <returns>带有别名的表名字符串</returns>
        public string TableWithNickName(string tableName, string nickName)
        {
            // SQL Server accepts an alias without AS, giving for example "[Orders] [o]".
            return TableFormat(tableName) + " " + TableFormat(nickName);
        }

        #endregion

        #region LikeSearchMark

        /// <summary>
        /// 返回带有数据库模糊查询符号的值字符串
        /// </summary>
        /// <param name="value">未添加数据库模糊查询符号的值字符串</param>
        /// <param name="Mode">模糊搜索模式</param>
        /// <returns>已添加数据库模糊查询符号的值字符串</returns>
        public string LikeSearchMark(string value, LikeExpressionMode Mode)
        {
            // The three known modes add % wildcards and then quote through ValueFormat, for
            // example Both with "ab" gives '%ab%'; any other mode returns the value as given,
            // without quotes.
            switch (Mode)
            {
                case LikeExpressionMode.Rigth:
                    return ValueFormat(value + "%");
                case LikeExpressionMode.Left:
                    return ValueFormat("%" + value);
                case LikeExpressionMode.Both:
                    return ValueFormat("%" + value + "%");
                default:
                    return value;
            }
        }

        #endregion

        public string GetSequenceValueSql(Insertion insertion, string seqName)
        {
            throw new NotSupportedException();
        }

        public string GetIdentityValueSql(Insertion insertion, string fieldName)
        {
            // The arguments are not used; @@identity gives the last identity value the connection
            // produced.
            return "select @@identity";
        }

        public string GetParamerterPrefix()
        {
            return "@";
        }
    }
}
