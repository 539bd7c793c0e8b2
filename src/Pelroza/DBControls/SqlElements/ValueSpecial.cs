/*
 * Pairs a property name with a raw value expression for inserts and updates. The expression is
 * wrapped in a direct-format Property and rendered against a fresh criterion built for the
 * insertion's or updation's class. SetNull and UpdateSkip are ready-made cases.
 */
namespace Pelroza.DBControls.SqlElements
{
    public class ValueSpecial
    {
        private string propertyName;
        public string PropertyName { get { return propertyName; } set { propertyName = value; } }
        private object valueExpression;
        public object ValueExpression { get { return valueExpression; } set { valueExpression = value; } }

        private string GetValueExpressionString(Criterion cri)
        {
            return Property.DirectFormat("{0}", valueExpression).GetPropertyExpression(cri);
        }

        internal string GetValueExpressionString(Insertion insertion)
        {
            // A new criterion is created on each call so that the expression is rendered for this
            // insertion's class.
            Criterion cri = insertion.Session.CreateCriterion(insertion.ClassName);
            return GetValueExpressionString(cri);
        }

        internal string GetValueExpressionString(Updation updation)
        {
            Criterion cri = updation.Session.CreateCriterion(updation.ClassName);
            return GetValueExpressionString(cri);
        }

        public ValueSpecial(string propertyName, object valueExpression)
        {
            this.propertyName = propertyName;
            this.valueExpression = valueExpression;
        }

        public static ValueSpecial SetNull(string propertyName)
        {
            return new ValueSpecial(propertyName, Property.DirectFormat("NULL"));
        }

        public static ValueSpecial UpdateSkip(string propertyName)
        {
            // Unlike SetNull, which passes a literal NULL through DirectFormat, this uses
            // Property.Format on the property's own name.
            return new ValueSpecial(
                    propertyName,
                    Property.Format("{0}", propertyName));
        }
    }
}
