/*
 * Produces SQLite SQL for the framework's query objects: identifiers go in backticks and values
 * become quoted literals. A DateTime is written in a fixed sortable text form. Paging appends a
 * LIMIT clause to the plain query, so it needs neither a primary key nor an order. Identity values
 * come from last_insert_rowid(), sequences are not supported, and parameters use the @ prefix.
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
    /// Sqlite3的数据库方言
    /// </summary>
    public class Sqlite3Dialect : IDaoDialect
    {
        #region Format

        /// <summary>
        /// 表名语句格式化
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns>格式化后的字符串</returns>
        public string TableFormat(string tableName)
        {
            return "`" + tableName + "`";
        }

        /// <summary>
        /// 字段名语句格式化
        /// </summary>
        /// <param name="fieldName">字段名</param>
        /// <returns>格式化后的字符串</returns>
        public string FieldFormat(string fieldName)
        {
            return "`" + fieldName + "`";
        }

        /// <summary>
        /// 值语句格式化
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>格式化后的字符串</returns>
        public string ValueFormat(object value)
        {
            if (value == null)
            {
                return "NULL";
            }

            // This test must run before the general DateTime branch, so an empty date becomes an
            // unquoted null rather than a formatted text.
            if (value.GetType() == typeof(DateTime) && DataConverter.IsEmpty(value))
            {
                return "null";
            }

            if (value.GetType() == typeof(DateTime))
            {
                // The fixed "yyyy-MM-dd HH:mm:ss" form in invariant culture makes stored dates
                // compare correctly as text. Fractions of a second are dropped.
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
            }

            string str = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            // Single quotes are doubled inside the literal, for example it's becomes 'it''s'.
            str = "'" + str.Replace("'", "''") + "'";
            return str;
        }

        #endregion

        #region GetQuerySql

        /// <summary>
        /// 取得指定标准的查询语句（Sqlite3数据库格式）
        /// </summary>
        /// <param name="criterion">查询标准</param>
        /// <returns>查询语句</returns>
        public string GetQuerySql(Criterion criterion)
        {
            SqlQueryStruct sqlQueryStruct = criterion.GetSqlQueryStruct();
            PagingStruct paging = criterion.PagingStruct;

            string sql = "select " + sqlQueryStruct.Select + " from " + sqlQueryStruct.From;
            if (sqlQueryStruct.Where != "")
            {
                sql += " where " + sqlQueryStruct.Where;
            }
            // The group clause is always inserted, even when empty, so spare spaces can appear.
            sql += " " + sqlQueryStruct.Group + " ";
            if (sqlQueryStruct.Order != "")
            {
                sql += " order by " + sqlQueryStruct.Order;
            }
            if (paging != null)
            {
                // Rows to skip before the page. Page 3 with size 20 gives (3 - 1) * 20 = 40 and
                // "limit 40,20", where SQLite reads the first number as the offset. Page 1 gives
                // "limit 0,20".
                int skip = (paging.CurrentPage - 1) * paging.PageSize;
                sql += " limit " + skip.ToString() + "," + paging.PageSize.ToString();
            }

            return sql;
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
            // Unlike the bracket dialect, the alias is joined with "as", giving for example
            // `Orders` as `o`.
            return TableFormat(tableName) + " as " + TableFormat(nickName);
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
            // example Left with "ab" gives '%ab'; any other mode returns the value as given,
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
            // The arguments are not used; SQLite's last_insert_rowid() reports the rowid of the
            // connection's last insert.
            return "select last_insert_rowid()";
        }

        public string GetParamerterPrefix()
        {
            return "@";
        }

    }
}
