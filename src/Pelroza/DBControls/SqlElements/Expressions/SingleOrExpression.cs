/*
 * Renders ` or expression` with no grouping, so it forms valid SQL only when placed after another
 * condition.
 */
namespace Pelroza.DBControls.SqlElements.Expressions
{
    internal class SingleOrExpression:Expression
    {
        private Expression expression;

        internal SingleOrExpression(Expression expression)
        {
            this.expression = expression;
        }

        public override string GetSql(Criterion criterion)
        {
            return " or " + expression.GetSql(criterion);
        }
    }
}
