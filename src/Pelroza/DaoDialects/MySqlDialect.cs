/*
 * Turns a Criterion into SQL text for MySQL. Names are quoted with backticks, and every non-null
 * literal is single-quoted with backslashes and quotes escaped. Paging is one trailing limit
 * clause appended after the full query, with no dependence on primary keys or orders.
 */
using System;
using System.Linq;
using Pelroza.DBControls;
using Pelroza.DBControls.SqlElements.Expressions;
using Pelroza.Mapping;

namespace Pelroza.DaoDialects
{
    public class MySqlDialect : IDaoDialect
    {
        public string TableFormat(string tableName)
        {
            return "`" + tableName + "`";
        }

        public string FieldFormat(string fieldName)
        {
            return "`" + fieldName + "`";
        }

        /// <summary>
        /// Unlike the Access dialect, numbers are quoted here too, so 5 becomes '5'. A DateTime is
        /// written as yyyy-MM-dd HH:mm:ss, and an empty one becomes null.
        /// </summary>
        public string ValueFormat(object value)
        {
            if (value == null)
            {
                return "NULL";
            }
            else if (value.GetType() == typeof(DateTime) && DataConverter.IsEmpty(value))
            {
                return "null";
            }
            else if (value.GetType() == typeof(DateTime))
            {
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
            }
            else
            {
                string str = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                // Backslashes are doubled and single quotes doubled, so a\b becomes 'a\\b' and
                // it's becomes 'it''s'.
                str = "'" + str.Replace("\\", "\\\\").Replace("'", "''") + "'";
                return str;
            }
        }

        public string GetQuerySql(DBControls.Criterion criterion)
        {
            DBControls.SqlElements.SqlQueryStruct sqlStructs = criterion.GetSqlQueryStruct();
            DBControls.SqlElements.PagingStruct pagingStruct = criterion.PagingStruct;

            string sqlStr = "select "+sqlStructs.Select+" from "+sqlStructs.From;
            if (sqlStructs.Where != "")
            {
                sqlStr += " where " + sqlStructs.Where;
            }
            sqlStr += " " + sqlStructs.Group + " ";
            if (sqlStructs.Order != "")
            {
                sqlStr += " order by " + sqlStructs.Order;
            }

            if (pagingStruct != null)
            {
                // Gives the offset of the page's first row; for example, page 3 with PageSize 10
                // adds "limit 20,10", and page 1 adds "limit 0,10".
                int start = (pagingStruct.CurrentPage - 1) * pagingStruct.PageSize;
                sqlStr += " limit " + start.ToString() + "," + pagingStruct.PageSize.ToString();
            }

            return sqlStr;
        }

        public string TableWithNickName(string tableName, string nickName)
        {
            // Both names are backtick-quoted, with "as" between them.
            return TableFormat(tableName) + " as " + TableFormat(nickName);
        }

        public string LikeSearchMark(string value, LikeExpressionMode Mode)
        {
            switch (Mode)
            {
                case LikeExpressionMode.Rigth:
                    return this.ValueFormat(value + "%");
                case LikeExpressionMode.Left:
                    return this.ValueFormat("%" + value );
                case LikeExpressionMode.Both:
                    return this.ValueFormat("%" + value + "%");
                default:
                    return value;
            }
        }

        public string GetSequenceValueSql(Insertion insertion, string seqName)
        {
            // Sequences are not available in this dialect, so this always throws.
            throw new NotSupportedException();
        }

        public string GetIdentityValueSql(Insertion insertion, string fieldName)
        {
            // Both arguments are ignored; last_insert_id() reports the value generated on the
            // current connection.
            return "select last_insert_id()";
        }

        /// <summary>
        /// Parameter names in commands for this dialect start with "?".
        /// </summary>
        public string GetParamerterPrefix()
        {
            return "?";
        }
    }
}
