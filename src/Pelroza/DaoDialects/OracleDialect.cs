/*
 * Oracle implementation of IDaoDialect. It double-quotes table and field names, turns values into
 * literals and wraps a query in ROWNUM paging. It also supplies the SQL for sequences and the
 * latest identity value, and the `:` parameter prefix. Criterion and Relation call these methods
 * while rendering, so the fragments they build through this dialect follow these quoting rules.
 */
using Pelroza.DBControls;
using Pelroza.DBControls.SqlElements;
using Pelroza.DBControls.SqlElements.Expressions;
using Pelroza.Mapping;
using System;

namespace Pelroza.DaoDialects
{
    public class OracleDialect:IDaoDialect
    {
        public string TableFormat(string tableName)
        {
            // Double quotes make Oracle treat the name as case-sensitive, so it must match the
            // stored table name exactly.
            return "\"" + tableName + "\"";
        }

        public string FieldFormat(string fieldName)
        {
            return "\"" + fieldName + "\"";
        }

        public string ValueFormat(object value)
        {
            if (value == null)
            {
                return "NULL";
            }
            // Dates are written with the invariant culture so the text matches the `yyyy-mm-dd
            // hh24:mi:ss` mask given to to_date; a value DataConverter.IsEmpty treats as empty
            // becomes null.
            if (value.GetType() == typeof(DateTime))
            {
                if (DataConverter.IsEmpty(value))
                {
                    return "null";
                }
                return "to_date('" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'yyyy-mm-dd hh24:mi:ss')";
            }
            // Non-date values, numbers included, become quoted strings in the invariant culture,
            // with each single quote doubled: O'Brien gives 'O''Brien'.
            string returnValue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            returnValue = "'" + returnValue.Replace("'", "''") + "'";
            return returnValue;
        }

        /// <summary>
        /// 获取Oracle分页的SQL语句
        /// SELECT x.* from (
        /// SELECT z.*,rownum table_row_num 
        /// from(  #query_sql#  ) z where rownum &lt;= #end_row#) x
        /// where x.table_row_num>=#start_row#;
        /// </summary>
        /// <param name="criterion">搜索条件</param>
        /// <returns></returns>
        public string GetQuerySql(Criterion criterion)
        {
            // The unpaged query is assembled first; Group is appended even when empty, which only
            // adds spaces.
            SqlQueryStruct sqlStruct = criterion.GetSqlQueryStruct();
            PagingStruct paging = criterion.PagingStruct;
            string querySql = "select " + sqlStruct.Select + " from " + sqlStruct.From;
            if (sqlStruct.Where != "")
            {
                querySql += " where " + sqlStruct.Where;
            }
            querySql += " " + sqlStruct.Group + " ";

            if (sqlStruct.Order != "")
            {
                querySql += " order by " + sqlStruct.Order;
            }

            if (paging != null)
            {
                // Rows are 1-based: page 3 of size 10 gives startRow 21 and endRow 30, and with
                // TotalRecords 25 endRow is clamped to 25.
                long startRow = (paging.CurrentPage - 1) * paging.PageSize + 1; //开始读取的行
                long endRow = startRow + paging.PageSize - 1; //终止读取的行
                endRow = endRow <= paging.TotalRecords ? endRow : paging.TotalRecords;

                string tableRowNum = "table_row_num";
                // ROWNUM is assigned as rows are returned, so `rownum >= 21` on its own would
                // return nothing. The inner query caps at endRow and names ROWNUM table_row_num,
                // so the outer query can filter on it as an ordinary column.
                querySql = "SELECT x.* from ( " +
                            "SELECT z.*,rownum " + tableRowNum + " from(  "
                            + querySql + ") z  where rownum<= " + endRow +
                             ") x   where x." + tableRowNum + " >= " + startRow;
            }

            return querySql;
        }

        /// <summary>
        /// 将表名和别名组合成sql语句(table_name alias) Example : m_user u
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="nickName"></param>
        /// <returns></returns>
        public string TableWithNickName(string tableName, string nickName)
        {
            return @"""" + tableName + @""" """ + nickName + @"""";
        }

        /// <summary>
        /// 获取一个相似查询值Sql格式表达式
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="Mode">  Rigth 右模糊  Left 左模糊  Both 全部</param>
        /// <returns></returns>
        public string LikeSearchMark(string value, LikeExpressionMode Mode)
        {
            // Wildcards are added before ValueFormat so they end up inside the quoted literal:
            // Rigth puts % after the value, Left before it, and Both on each side. An unknown mode
            // returns the raw value unquoted.
            switch (Mode)
            {                    // 右模糊                //  左模糊                   // 全模糊                       
                case LikeExpressionMode.Rigth: return ValueFormat(value + "%");
                case LikeExpressionMode.Left: return ValueFormat("%" + value);
                case LikeExpressionMode.Both: return ValueFormat("%" + value + "%");
                default: return value;
            }
        }

        /// <summary>
        /// 获取序列的Value
        /// </summary>
        /// <param name="insertion"></param>
        /// <param name="seqName"></param>
        /// <returns></returns>
        public string GetSequenceValueSql(Pelroza.DBControls.Insertion insertion, string seqName)
        {
            return "select " + seqName + ".nextval from dual";
        }

        /// <summary>
        /// Oracle的会话没有最后的自增值，取表中最大的值
        /// </summary>
        /// <param name="insertion"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public string GetIdentityValueSql(Pelroza.DBControls.Insertion insertion, string fieldName)
        {
            // Looks up the insertion's class in the configured mappings to get its table, then
            // selects the largest value of the field there.
            return "select max(" + FieldFormat(fieldName) + ") from " + TableFormat(insertion.Session.SessionFactory.Configer.GetMap(insertion.ClassName).TableName);
        }

        /// <summary>
        /// 获取参数占位符 Example:@,?,:
        /// </summary>
        /// <returns></returns>
        public string GetParamerterPrefix()
        {
            return ":";
        }
    }
}
