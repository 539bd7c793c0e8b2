using System;

namespace Pelroza.DBControls.SqlElements
{
    /// <summary>
    /// Projection Class
    /// Represent a value to be displayed
    /// </summary>
    public class Projection
    {
        private Property propertyExpression;
        /// <summary>
        /// Property Expressions
        /// </summary>
        public Property PropertyExpression
        {
            get { return propertyExpression; }
        }
        /// <summary>
        /// NickName of Projection
        /// </summary>
        public string NickName
        {
            get { return nickName; }
        }
        private string nickName = "";

        private Projection() { }

        internal Projection(Property propertyExpression)
        {
            this.propertyExpression = propertyExpression;
        }

        /// <summary>
        /// Set the nickName
        /// </summary>
        /// <param name="nickName">Alias</param>
        /// <returns></returns>
        public Projection AS(string nickName)
        {
            // This changes this instance and returns it, so the alias applies wherever the same
            // Projection is used.
            this.nickName = nickName;
            return this;
        }

        /// <summary>
        /// Transform the Projection to a Sql Section
        /// </summary>
        /// <param name="Criterion">Criterion which has this Projection</param>
        /// <returns></returns>
        public string ToSql(Criterion Criterion)
        {
            // String parameters become prefixed, dialect-formatted field names. The alias is
            // appended after the expression, trimmed.
            string result = propertyExpression.GetPropertyExpression(Criterion);
            if (nickName!="")
            {
                result += " as " + Criterion.Dialect.FieldFormat(nickName.Trim());
            }
            return result;
        }
        
        /// <summary>
        /// Add a projection
        /// </summary>
        /// <param name="propertyExpression">Projection</param>
        /// <returns></returns>
        public static Projection Add(Object propertyExpression)
        {
            // The argument may be a property name or a Property; it is put in place of {0} when
            // rendered.
            return new Projection(Property.Format("{0}",propertyExpression));
        }
        /// <summary>
        /// Count operation
        /// </summary>
        /// <returns></returns>
        public static Projection Count()
        {
            // There are no parameters, so count(*) is emitted as written and gets no table prefix
            // in a join.
            return new Projection(Property.Format("count(*)"));
        }
        /// <summary>
        /// Max operation
        /// </summary>
        /// <param name="propertyExpression">Expression to be computed by using max</param>
        /// <returns></returns>
        public static Projection Max(Object propertyExpression)
        {
            return new Projection(Property.Format("max({0})", propertyExpression));
        }
        /// <summary>
        /// Min Operation
        /// </summary>
        /// <param name="propertyExpression">Expression to be computed by using min</param>
        /// <returns></returns>
        public static Projection Min(Object propertyExpression)
        {
            return new Projection(Property.Format("min({0})", propertyExpression));
        }
        /// <summary>
        /// Sum operation
        /// </summary>
        /// <param name="propertyExpression">Expression to be computed by using sum</param>
        /// <returns></returns>
        public static Projection Sum(Object propertyExpression)
        {
            return new Projection(Property.Format("sum({0})", propertyExpression));
        }
        /// <summary>
        /// Avg Operation
        /// </summary>
        /// <param name="propertyExpression">Expression to be computed by using avg</param>
        /// <returns></returns>
        public static Projection Avg(Object propertyExpression)
        {
            return new Projection(Property.Format("avg({0})", propertyExpression));
        }
    }
}
