/*
 * Renders a subquery condition, `property [not] in ( subquery )`, where the subquery is another
 * Criterion narrowed to select a single property; Restrictions.InCriterion and NotInCriterion
 * build it.
 */
namespace Pelroza.DBControls.SqlElements.Expressions
{
    internal class InExpression : Expression
    {
        object targetPropertyExpression = "";

        Criterion targetCriterion;

        private bool isNotIn = false;

        /// <summary>
        /// IS NOT IN
        /// </summary>
        public bool IsNotIn
        {
            get { return isNotIn; }
            set { isNotIn = value; }
        }

        private InExpression() { }

        internal InExpression(object propertyExpression, object targetPropertyExpression, Criterion targetCriterion)
        {
            this.propertyExpression = propertyExpression;
            this.targetPropertyExpression = targetPropertyExpression;
            this.targetCriterion = targetCriterion;
        }

        public override string GetSql(Criterion criterion)
        {
            // The target's orders, projections and relations are cleared before the single
            // projection is added. This makes the subquery select exactly one column, and repeated
            // GetSql calls do not stack projections.
            targetCriterion.ResetOrders();
            targetCriterion.ResetProjections();
            targetCriterion.ResetRelations();

            targetCriterion.AddProjection(Projection.Add(targetPropertyExpression));
            return GetPropertyExpression(criterion) + ( isNotIn ? " not" : "" )
                + " in ( "
                 + targetCriterion.ToSql() + ")";
        }
    }
}
