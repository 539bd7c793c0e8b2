/*
 * Holds the five clauses of a SQL query (select, from, where, order, group) as separate strings,
 * each of which can be read or replaced on its own after construction.
 */
using System.Linq;

namespace Pelroza.DBControls.SqlElements
{
    public class SqlQueryStruct
    {
        private string select = "";
        private string from = "";
        private string where = "";
        private string order = "";
        private string group = "";

        public string Select
        {
            get { return select; }
            set { select = value; }
        }
        public string From
        {
            get { return from; }
            set { from = value; }
        }
        public string Where
        {
            get { return where; }
            set { where = value; }
        }
        public string Order
        {
            get { return order; }
            set { order = value; }
        }
        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        /// <summary>
        /// Internal, so instances are created only within this assembly; each argument overwrites
        /// its empty-string default as given, so a null argument leaves that clause null.
        /// </summary>
        internal SqlQueryStruct(string select, string from, string where, string order,string group)
        {
            this.select = select;
            this.from = from;
            this.where = where;
            this.order = order;
            this.group = group;
        }
    }
}
