/*
 * Renders `property [not] in (v1,v2,...)` from a fixed value array, formatting each value through
 * the criterion's dialect.
 */
namespace Pelroza.DBControls.SqlElements.Expressions
{
    internal class InRangeExpression:Expression
    {
        object[] range;
        private bool isNotIn = false;

        public bool IsNotIn
        {
            get { return isNotIn; }
            set { isNotIn = value; }
        }
        
        internal InRangeExpression(object propertyExpression, object[] range)
        {
            this.propertyExpression = propertyExpression;
            this.range = range;
        }

        public override string GetSql(Criterion criterion)
        {
            string rangeSql = GetPropertyExpression(criterion) + (isNotIn ? " not" : "" ) + " in (";

            string rangeValue = "";
            foreach (object rv in range)
            {
                // Each value is prefixed with a comma, and Substring(1) below drops the first one,
                // so two values give `a,b`.
                rangeValue += "," + criterion.Dialect.ValueFormat(rv);
            }

            if (rangeValue == "")
            {
                // An empty array cannot form valid `in ()` SQL, so a constant is returned instead:
                // `1 = 0` matches no row for IN, and `1 = 1` matches every row for NOT IN.
                return isNotIn ? "1 = 1" : "1 = 0";
            }
            rangeValue = rangeValue.Substring(1);
            rangeSql += rangeValue + ")";

            return rangeSql;
        }
    }
}
