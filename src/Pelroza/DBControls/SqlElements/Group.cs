using System.Collections.Generic;

namespace Pelroza.DBControls.SqlElements
{
    /// <summary>
    /// Group section of Sql
    /// </summary>
    public class Group
    {
        private object propertyExpression;
        private Criterion parentCriterion;
        /// <summary>
        /// PropertyExpression of Group Section
        /// Should consists of everywhere of the Sql
        /// </summary>
        public object PropertyExpression
        {
            get { return propertyExpression; }
            set { propertyExpression = value; }
        }


        /// <summary>
        /// Add a having Expression used only in group. Logic-only to stisfy user's request.not strict with any mechanism.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public Group AddHavingExpression(Criterion criterion,Expressions.Expression expression)
        {
            // Each having keeps its own criterion, which may differ from the parent. Returns this
            // so calls can be chained.
            havingExpressions.Add(new HavingStruct(criterion,expression));
            return this;
        }
        List<HavingStruct> havingExpressions = new List<HavingStruct>();

        internal Group(Criterion parentCriterion , object propertyExpression)
        {
            this.propertyExpression = propertyExpression;
            this.parentCriterion = parentCriterion;
        }


        /// <summary>
        /// Transform to a Sql Section
        /// </summary>
        /// <returns></returns>
        public string ToSql()
        {
            // With a null or empty property expression the whole clause is dropped, including any
            // having expressions already added.
            if (propertyExpression == null || propertyExpression.ToString()=="")
            {
                return "";
            }
            // The "{0}" format passes the expression through Property, so it renders against the
            // parent criterion.
            string groupSql = "group by " + Property.Format("{0}", propertyExpression).GetPropertyExpression(parentCriterion);
            if (havingExpressions.Count == 0)
            {
                return groupSql;
            }
            string havingStr = "";
            foreach (var item in havingExpressions)
            {
                // Every item gets a leading " and ", so the first one must be stripped afterwards.
                havingStr += " and " + item.ToSql();
            }
            // Removes the first five characters, " and ". For example, " and a>1 and b<2" becomes
            // "a>1 and b<2".
            havingStr = havingStr.Substring(5);
            return groupSql + " having " + havingStr;
        }
    }
    /// <summary>
    /// Pairs a having expression with the criterion it is rendered against.
    /// </summary>
    class HavingStruct
    {
        Criterion criterion;
        Expressions.Expression expression;

        internal HavingStruct(Criterion criterion, Expressions.Expression expression)
        {
            this.criterion = criterion;
            this.expression = expression;
        }

        internal string ToSql()
        {
            return expression.GetSql(criterion);
        }
    }
}
