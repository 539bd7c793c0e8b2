/*
 * Builds a SQL like condition: the dialect's LikeSearchMark decorates the value's string form for
 * the chosen mode, and the result follows the property expression rendered against the given
 * criterion.
 */
namespace Pelroza.DBControls.SqlElements.Expressions
{
    /// <summary>
    /// Like Expression
    /// Overrides the GetSql Method of the Expression Class
    /// </summary>
    class LikeExpression : Expression
    {
        LikeExpressionMode mode;
        object value = "";

        public LikeExpression(object PropertyExpression,LikeExpressionMode Mode, object Value)
        {
            this.propertyExpression = PropertyExpression;
            this.mode = Mode;
            this.value = Value;
        }
        public override string GetSql(Criterion criterion)
        {
            string strValue = criterion.Dialect.LikeSearchMark(value.ToString(), mode);
            return GetPropertyExpression(criterion) + " like " + strValue;
        }
    }
}
