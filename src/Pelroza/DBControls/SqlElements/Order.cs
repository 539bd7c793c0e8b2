/*
 * Builds ORDER BY items: the static Asc and Desc factories capture a property expression and a
 * direction, and ToSql later resolves that expression against a criterion and appends asc or desc.
 */
namespace Pelroza.DBControls.SqlElements
{
    /// <summary>
    /// 排序工具类
    /// </summary>
    public class Order
    {
        internal const string AscString = "asc";

        internal const string DescString = "desc";

        /// <summary>
        /// 属性表达式Exmaple:model.id
        /// </summary>
        private Property propertyExpression;

        /// <summary>
        /// 属性表达式
        /// </summary>
        public Property PropertyExpression
        {
            get { return propertyExpression; }
        }
        
        /// <summary>
        /// 排序类型(asc,desc)
        /// </summary>
        public string OrderType
        {
            get
            {
                return isAsc ? AscString : DescString;
            }
        }

        /// <summary>
        /// Ascending by default; fields have no setters, so the direction and expression are fixed
        /// once an Order is created.
        /// </summary>
        private bool isAsc = true;
        private Order() { }

        private Order(object propertyExpression, bool isAsc)
        {
            // Wrapping through a bare "{0}" format lets callers pass either a plain string or a
            // Property.
            this.propertyExpression = Property.Format("{0}", propertyExpression);
            this.isAsc = isAsc;
        }

        /// <summary>
        /// 转为SQL
        /// </summary>
        /// <param name="criterion"></param>
        /// <returns></returns>
        public string ToSql(Criterion criterion)
        {
            // Example: Desc("model.id") yields the resolved expression, one space, then "desc".
            return this.propertyExpression.GetPropertyExpression(criterion)
                + " " + OrderType;
        }

        /// <summary>
        /// 升序
        /// </summary>
        /// <param name="PropertyExpression">属性表达式</param>
        /// <returns></returns>
        public static Order Asc(object PropertyExpression)
        {
            return new Order(PropertyExpression, true);
        }

        /// <summary>
        /// 降序
        /// </summary>
        /// <param name="PropertyExpression">属性表达式</param>
        /// <returns></returns>
        public static Order Desc(object PropertyExpression)
        {
            return new Order(PropertyExpression, false);
        }
    }
}
