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
            if (range.Length == 0)
            {
                return isNotIn ? "1 = 1" : "1 = 0";
            }
            string rangeSql = GetPropertyExpression(criterion) + (isNotIn ? " not" : "" ) + " in (";

            string rangeValue = "";
            foreach (object rv in range)
            {
                rangeValue += "," + criterion.Dialect.ValueFormat(rv);
            }

            rangeValue = rangeValue == "" ? "" : rangeValue.Substring(1);
            rangeSql += rangeValue + ")";

            return rangeSql;
        }
    }
}
