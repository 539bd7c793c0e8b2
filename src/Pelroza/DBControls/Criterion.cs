using System;
using System.Collections.Generic;
using Pelroza.Sessions;
using Pelroza.Mapping;
using Pelroza.DBControls.SqlElements;
using System.Reflection;
using Pelroza.DBControls.SqlElements.Expressions;
using Pelroza.Exceptions;
using Pelroza.SessionFactories;
using Pelroza.DaoDialects;
using System.Linq;
using Pelroza.Properties;
namespace Pelroza.DBControls
{
    /// <summary>
    /// Criterion Class ,Provide a way to query or prepare a query sql 
    /// </summary>
    public class Criterion
    {
        private Session session;
        private string className = "";
        private string nickName = "";
        private Criterion relationParent = null;
        private Group groupSection = null;
        private PagingStruct pagingStruct = null;

        private List<Projection> projections = new List<Projection>();
        private List<Relation> relations = new List<Relation>();
        private List<Expression> expressions = new List<Expression>();
        private List<Order> orders = new List<Order>();
        private Criterion() { }
        internal Criterion(Session session, string className)
        {
            this.session = session;
            this.className = className;
        }

        /// <summary>
        /// The name of a class which called or created the Criterion
        /// </summary>
        public string ClassName
        {
            get { return className; }
        }

        /// <summary>
        /// The name of a sql Table which stored the datas
        /// It is mapped to the Criterion's ClassName
        /// </summary>
        public string TableName
        {
            get { return Map.TableName; }
        }

        /// <summary>
        /// Get the corresponding Field Name by using a properterty name
        /// shortcut for Map.GetFiled(propertyName).FieldName;
        /// </summary>
        /// <param name="propertyName">The property name to be transform to a field name</param>
        /// <returns></returns>
        public string GetFieldName(string propertyName)
        {
            return Map.GetField(propertyName).FieldName;
        }

        /// <summary>
        /// return a string consists of answer prefix and dot if there have some relational criteria 
        /// </summary>
        /// <returns></returns>
        public string GetPrefix()
        {
            // A prefix is produced only when this criterion takes part in a join, by owning
            // relations or being the target of one. A single-table query gets bare field names.
            if (relations.Count <= 0 && relationParent == null)
            {
                return "";
            }
            // The alias wins over the table name, and an alias of only spaces counts as none here.
            string result = nickName.Trim() != "" ? Dialect.TableFormat(nickName.Trim()) : Dialect.TableFormat(TableName);
            result += ".";
            return result;
        }

        /// <summary>
        /// The Session of this Criterion
        /// </summary>
        public Session Session
        {
            get { return session; }
        }

        /// <summary>
        /// The SessionFactory
        /// </summary>
        public SessionFactory SessionFactory
        {
            get { return session.SessionFactory; }
        }

        /// <summary>
        /// The Configer of this Criterion
        /// </summary>
        public Configer Configer
        {
            get { return SessionFactory.Configer; }
        }

        /// <summary>
        /// The Map(related to Xml configuration file) of this Criterion
        /// </summary>
        public Mapping.Mapping Map
        {
            get
            {
                // The map is looked up from the Configer on every access, keyed by the class name.
                return Configer.GetMap(this.className);

            }
        }

        /// <summary>
        /// The Dialect of Dao
        /// </summary>
        public IDaoDialect Dialect
        {
            get
            {
                return Configer.Dialect;
            }
        }

        /// <summary>
        /// This Criterion NickName
        /// </summary>
        public string NickName
        {
            get { return nickName; }
        }

        /// <summary>
        /// Give this Criterion a AliasName
        /// </summary>
        /// <param name="nickName">Alias</param>
        /// <returns>This Criterion</returns>
        public Criterion AS(string nickName)
        {
            this.nickName = nickName;
            return this;
        }

        /// <summary>
        /// Get all projections. The projections would not be rendered to the sql unless the methord ToSql is used
        /// </summary>
        public List<Projection> Projections
        {
            get { return projections; }
        }

        /// <summary>
        /// Clear all data of projections
        /// </summary>
        public void ResetProjections()
        {
            projections.Clear();
        }

        /// <summary>
        ///  Add a projection to this Criterion.
        /// </summary>
        /// <param name="projection">The projection to be Added</param>
        /// <returns>This Criterion</returns>
        public Criterion AddProjection(Projection projection)
        {
            projections.Add(projection);
            return this;
        }

        /// <summary>
        /// Add all business fields to the Projection list
        /// </summary>
        /// <returns>This Criterion</returns>
        public Criterion AddBusinessProjections()
        {
            // This appends without clearing, so a second call, or earlier projections of the same
            // fields, give duplicate columns.
            foreach (var item in Map.Fields)
            {
                projections.Add(Projection.Add(item.Value.PropertyName));
            }
            return this;
        }

        public string GetSelectSection()
        {
            string SqlSelect = "";
            // With no projections the result is every column: the prefix plus "*".
            if (projections.Count <= 0)
            {
                return GetPrefix() + "*";
            }
            foreach (var item in projections)
            {
                SqlSelect += "," + item.ToSql(this);
            }
            // Each item was written with a leading comma, so the first character is cut: items a
            // and b give ",a,b", then "a,b".
            SqlSelect = SqlSelect != "" ? SqlSelect.Substring(1) : "";
            return SqlSelect;
        }

        internal Criterion RelationParent
        {
            get { return relationParent; }
            set { relationParent = value; }
        }

        /// <summary>
        /// Get all relations from current criterion to target criterion
        /// </summary>
        public List<Relation> Relations
        {
            get { return relations; }
        }

        /// <summary>
        /// Clear all data of relations
        /// </summary>
        public void ResetRelations()
        {
            relations.Clear();
        }

        /// <summary>
        /// Create a left join relation from this Criterion to the designated criterion
        /// </summary>
        /// <param name="criterion">Target Criterion</param>
        /// <returns>The created Relation</returns>
        public Relation AddLeftJoinRelation(Criterion criterion)
        {
            Relation result = Relation.LeftJoin(this, criterion);
            relations.Add(result);
            return result;
        }

        /// <summary>
        /// Create an inner join relation from this Criterion to the designated criterion
        /// </summary>
        /// <param name="criterion">Target Criterion</param>
        /// <returns>The created Relation</returns>
        public Relation AddInnerJoinRelation(Criterion criterion)
        {
            Relation result = Relation.InnerJoin(this, criterion);
            relations.Add(result);
            return result;
        }

        public string GetFromSection()
        {
            string FromSection = Dialect.TableFormat(TableName);
            // The alias is checked as given, without trimming.
            if (NickName != "")
            {
                FromSection = Dialect.TableWithNickName(TableName, NickName);
            }
            return FromSection;
        }

        /// <summary>
        /// Get all Expressions ,the expressions would not be transform to sql unless the methord ToSql is used;
        /// </summary>
        public List<Expression> Expressions
        {
            get { return expressions; }
        }

        /// <summary>
        /// Clear all data of expressions
        /// </summary>
        public void ResetExpressions()
        {
            expressions.Clear();
        }

        /// <summary>
        /// Add an expressions
        /// </summary>
        /// <param name="expression">Expression</param>
        /// <returns>This Criterion</returns>
        public Criterion AddExpression(Expression expression)
        {
            expressions.Add(expression);
            return this;
        }

        /// <summary>
        /// Add a Predefined expression list generated by business data which is usually called an Example
        /// </summary>
        /// <param name="biz">Business Data</param>
        /// <returns>This Criterion</returns>
        public Criterion AddExample(Business biz)
        {
            foreach (var item in Map.Fields)
            {
                Field field = item.Value;
                object value = TypeChecker.GetPropertyValue(biz, field.PropertyName);
                // Only values that DataConverter.IsEmpty does not treat as empty become equality
                // conditions, and these end up and-joined.
                if (!DataConverter.IsEmpty(value))
                {
                    AddExpression(Restrictions.EQ(field.PropertyName, value));
                }
            }
            return this;
        }

        /// <summary>
        /// Joins conditions with " and ". Only the first expression decides how many leading
        /// characters are cut: 5 for the " and " added here, or 4 when it is a SingleOrExpression.
        /// A SingleOrExpression's text is added with no connector, and its SQL is expected to begin
        /// with a four-character one. Example: A then B give " and A and B", which is cut to "A and
        /// B".
        /// </summary>
        public string GetWhereSection()
        {
            string whereSection = "";
            int fIndex = 0;
            foreach (var expression in expressions)
            {
                // This is an exact type match, so a class derived from SingleOrExpression takes
                // the " and " path.
                if (expression.GetType() == typeof(SingleOrExpression))
                {
                    whereSection += expression.GetSql(this);
                    if (fIndex == 0)
                    {
                        fIndex = 4;
                    }
                }
                else
                {
                    whereSection += " and " + expression.GetSql(this);
                    if (fIndex == 0)
                    {
                        fIndex = 5;
                    }
                }
            }
            whereSection = whereSection != "" ? whereSection.Substring(fIndex) : "";
            return whereSection;
        }

        /// <summary>
        /// Looks one level each way: this criterion, its direct parent and its direct relation
        /// targets. The whole joined query carries a single group section.
        /// </summary>
        internal bool IsExistGroup()
        {
            if (groupSection != null)
            {
                return true;
            }
            if (relationParent != null && relationParent.groupSection != null)
            {
                return true;
            }
            foreach (var item in relations)
            {
                if (item.Criterion.groupSection != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set the Criterion's Group Section
        /// </summary>
        /// <param name="propertyExpression">Property Expression</param>
        /// <returns></returns>
        public Group SetGroup(object propertyExpression)
        {
            // This also throws on a second call for the same criterion, since its own group
            // already counts.
            if (IsExistGroup())
            {
                throw new SqlException(Resources.SqlMoreThanOneGroup);
            }
            groupSection = new Group(this, propertyExpression);
            return groupSection;
        }

        public string GetGroupSection()
        {
            if (groupSection == null)
            {
                return "";
            }
            return groupSection.ToSql();
        }

        /// <summary>
        /// All orders added. The Orders would not be transform to sql unless the methord ToSql is used
        /// </summary>
        public List<Order> Orders
        {
            get { return orders; }
        }

        /// <summary>
        /// Add a order. The Orders would not be transform to sql unless the methord ToSql is used
        /// </summary>
        /// <param name="order">The Order to be added</param>
        /// <returns></returns>
        public Criterion AddOrder(Order order)
        {
            orders.Add(order);
            return this;
        }

        /// <summary>
        /// Clear all data of orders
        /// </summary>
        public void ResetOrders()
        {
            orders.Clear();
        }

        public string GetOrderSection()
        {
            string OrderSection = "";
            foreach (var item in orders)
            {
                OrderSection += ","+item.ToSql(this);
            }
            OrderSection = OrderSection != "" ? OrderSection.Substring(1) : "";
            return OrderSection;
        }

        /// <summary>
        /// PagingStruct (including page information such as totalpage,totalrecords)
        /// </summary>
        public PagingStruct PagingStruct
        {
            get { return pagingStruct; }
        }

        /// <summary>
        /// Set paging feature
        /// </summary>
        /// <param name="pageSize">Record limit in one page</param>
        /// <returns></returns>
        public Criterion SetPaging(int pageSize)
        {
            // This always restarts at page 1, so call it before SetCurrentPage.
            pagingStruct = new PagingStruct(pageSize, 1);
            return this;
        }
        /// <summary>
        /// Set paging feature
        /// </summary>
        /// <param name="currentPage">Specify the current page</param>
        /// <returns></returns>
        public Criterion SetCurrentPage(uint currentPage)
        {
            if(pagingStruct==null)
            {
                // Without earlier paging, a page size of 10 is assumed.
                pagingStruct = new PagingStruct(10,1);
            }
            // The cast is unchecked by default, so values above int.MaxValue turn negative. Page 0
            // is stored as given.
            this.PagingStruct.CurrentPage = (int)currentPage;
            return this;
        }

        /// <summary>
        /// Get a sql query struct which easy for further processing or reference.It would get a very different result from you expected if you called this method more than once
        /// </summary>
        /// <returns></returns>
        public SqlQueryStruct GetSqlQueryStruct()
        {
            // Only the direct relations are merged, one level deep, in the order they were added.
            string select = GetSelectSection();
            string fromPrefix = "";
            string from = GetFromSection();
            string where = GetWhereSection();
            string order = GetOrderSection();
            string group = GetGroupSection();

            foreach (var item in relations)
            {
                // A target's group replaces this criterion's own, and SetGroup keeps at most one
                // group across the join.
                if (item.Criterion.groupSection!=null)
                {
                    group = item.Criterion.GetGroupSection();
                }
                select += "," + item.Criterion.GetSelectSection();
                // One opening parenthesis per relation goes before the base table, so two
                // relations put "((" in front.
                fromPrefix += "(";
                from += " " + item.ToFromSql();
                var itemWhere = item.Criterion.GetWhereSection();
                // Target conditions are and-joined after this criterion's own. Empty ones are
                // skipped so that no dangling " and " appears.
                if (itemWhere != "")
                {
                    where = where != "" ? where + " and " + itemWhere : where + itemWhere;
                }
                var itemOrder = item.Criterion.GetOrderSection();
                if (itemOrder != "")
                {
                    order = order != "" ? order + "," + itemOrder : order + itemOrder;
                }
            }
            return new SqlQueryStruct(select, fromPrefix + from, where, order,group);
        }

        /// <summary>
        /// When paging is set, this runs a count query on the session before the page SQL is built.
        /// As a side effect it fills TotalRecords and TotalPages.
        /// </summary>
        public string ToSql()
        {
            if (pagingStruct != null)
            {
                SqlQueryStruct queryStruct = GetSqlQueryStruct();
                // Select and order are left out, since they do not change the row count.
                string totalSql = "select count(*) as tmp_count from " + queryStruct.From + (queryStruct.Where == "" ? "" : " where " + queryStruct.Where);
                if (queryStruct.Group != "")
                {
                    // With a group, the inner query returns one row per group, so the outer count
                    // gives the number of groups. The derived table is given an alias because many
                    // SQL dialects require one.
                    totalSql = "select count(*) from (" + totalSql + " " + queryStruct.Group + ") tmp_group_count";
                }
                pagingStruct.TotalRecords=DataConverter.To<long>(session.GetCellData(totalSql));
                // On a session error no SQL is returned, and the empty string stands for the
                // failure.
                if (Session.IsExistError)
                {
                    return "";
                }
                // Rounds up: 25 records at PageSize 10 give 2.5, so 3 pages. PageSize must be
                // above zero, or the division is by zero in floating point.
                pagingStruct.TotalPages = (int)Math.Ceiling((double)pagingStruct.TotalRecords / pagingStruct.PageSize);
            }
            return Dialect.GetQuerySql(this);
        }
    }
}
