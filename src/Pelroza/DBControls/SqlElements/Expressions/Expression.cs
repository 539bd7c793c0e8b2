/*
 * Base for query conditions: each subclass renders its own SQL for a criterion from a stored
 * property expression of any type.
 */
using Pelroza.DaoDialects;

namespace Pelroza.DBControls.SqlElements.Expressions
{
    public abstract class Expression
    {
        protected object propertyExpression;

        public abstract string GetSql(Criterion criterion);

        /// <summary>
        /// 属性表达式
        /// </summary>
        public object PropertyExpression
        {
            get { return propertyExpression; }
        }

        internal string GetPropertyExpression(Criterion criterion)
        {
            // Passing the stored value through a bare "{0}" format lets a plain string or a
            // Property be resolved the same way.
            return Property.Format("{0}", propertyExpression).GetPropertyExpression(criterion);
        }

    }
}
