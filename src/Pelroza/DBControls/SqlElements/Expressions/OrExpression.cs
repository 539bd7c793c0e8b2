/*
 * Combines two expressions as `(ex1 or ex2)`; the parentheses keep the OR grouped when it is
 * joined to other conditions with `and`.
 */
using Pelroza.DBControls.SqlElements.Expressions;

namespace Pelroza.DBControls.SqlElements.Expressions
{
    internal class OrExpression:Expression
    {
        Expression expression1;
        Expression expression2;

        private OrExpression() { }
        
        internal OrExpression(Expression ex1,Expression ex2)
        {
            expression1 = ex1;
            expression2 = ex2;
        }

        public override string GetSql(Criterion criterion)
        {
            return "(" + expression1.GetSql(criterion) + " or " + expression2.GetSql(criterion) + ")";
        }
    }
}
