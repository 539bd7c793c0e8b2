/*
 * Wraps a ready-made Property fragment as a condition whose SQL is that fragment resolved against
 * the criterion.
 */
namespace Pelroza.DBControls.SqlElements.Expressions
{
    internal class CustomExpression:Expression
    {
        internal CustomExpression(Property Expression)
        {
            propertyExpression = Expression;
        }

        public override string GetSql(Criterion criterion)
        {
            return GetPropertyExpression(criterion);
        }
    }
}
