/*
 * Renders one condition as the inherited property expression, the operator text exactly as given,
 * and the dialect-formatted value, separated by single spaces.
 */
namespace Pelroza.DBControls.SqlElements.Expressions
{
    class SimpleExpression:Expression
    {
        private string op = "";
        public string Op { get { return op; } }
        object value;
        public object Value { get { return value; } }

        private SimpleExpression() { }

        internal SimpleExpression(object propertyExpression,string op, object value)
        {
            this.propertyExpression = propertyExpression;
            this.op = op;
            this.value = value;
        }

        public override string GetSql(Criterion criterion)
        {
            Pelroza.DaoDialects.IDaoDialect dialect = criterion.Dialect;
            // For an op of "=" and a value of 5, this yields the property expression, " = ", then
            // whatever the dialect's ValueFormat returns for 5.
            return GetPropertyExpression(criterion) + " " + op + " " + dialect.ValueFormat(value);
        }
    }

}
