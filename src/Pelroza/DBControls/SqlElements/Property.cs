using System;
using System.Collections.Generic;
using Pelroza.Mapping;
using Pelroza.DBControls.SqlElements.Expressions;

namespace Pelroza.DBControls.SqlElements
{
    /// <summary>
    /// Represent a sql expression
    /// </summary>
    public class Property
    {
        /// <summary>
        /// it may be a sql Field name or other Property
        /// </summary>
        protected object[] parameters;
        /// <summary>
        /// sql expression
        /// </summary>
        protected string expression = "";

        protected Property() { }
        /// <summary>
        /// Create a Property by using expression and parameters
        /// In the expression, each parameter (a property name or another Property) is marked as {n}
        /// </summary>
        /// <example>Prefix(Colum1={0},CONCAT(Colum2,'Right'))</example>
        /// <param name="Expression">Sql expression</param>
        /// <param name="Parameters">Expression parameters</param>
        /// <returns></returns>
        public static Property Format(String Expression, params object[] Parameters)
        {
            Property prop = new Property();
            prop.expression = Expression;
            prop.parameters = Parameters;
            return prop;
        }

        /// <summary>
        /// Same As Format(String Expression,params object[] Parameters) Except that all values would be transform to a datbase value format(Sample:string 14 would be transform to '14' )
        /// </summary>
        /// <param name="Expression"></param>
        /// <param name="Parameters"></param>
        /// <returns></returns>
        public static Property DirectFormat(String Expression, params object[] Parameters)
        {
            DirectProperty prop = new DirectProperty();
            prop.expression = Expression;
            prop.parameters = Parameters;
            return prop;
        }

        static internal string GetPrefixFormatFieldName(Criterion cri, string PropertyName)
        {
            // The prefix is empty outside a join.
            return cri.GetPrefix() + cri.Dialect.FieldFormat(cri.Map.GetField(PropertyName).FieldName);
        }

        /// <summary>
        /// get expression string that consists of all the field names, sub expression and formats rightly
        /// </summary>
        /// <param name="criterion">Criterion which has this Property</param>
        /// <returns></returns>
        internal virtual string GetPropertyExpression(Criterion criterion)
        {
            // Each string parameter is a property name and becomes prefix plus formatted field
            // name. Nested Properties render recursively, and any other value goes to
            // string.Format as it is. Example: Format("{0}+{1}", "Qty", 5) gives the Qty field,
            // then "+5". A null parameter throws on GetType.
            List<object> nPars = new List<object>();
            foreach (var par in parameters)
            {
                var type = par.GetType();
                // Only the Property class itself and its direct subclasses recurse; deeper
                // subclasses fall through to the last branch.
                if (type == this.GetType() || type.BaseType == this.GetType())
                {
                    nPars.Add(((Property)par).GetPropertyExpression(criterion));
                }
                else if (type == typeof(string))
                {
                    nPars.Add(GetPrefixFormatFieldName(criterion, (string)par));
                }
                else
                {
                    nPars.Add(par);
                }
            }
            // Literal braces in the expression must be doubled, and an index with no matching
            // parameter throws FormatException.
            return string.Format(expression, nPars.ToArray());
        }
        /// <summary>
        /// Get all Fileds in this Property
        /// </summary>
        /// <param name="cri">Criterion</param>
        /// <returns>Field List</returns>
        public virtual List<Field> GetContainFields(Criterion cri)
        {
            List<Field> result = new List<Field>();
            foreach (var par in parameters)
            {
                var type = par.GetType();
                if (type == this.GetType() || type.BaseType == this.GetType())
                {
                    result.AddRange(((Property)par).GetContainFields(cri));
                }
                else if (type == typeof(string) && cri.Map.IsFieldExist((string)par))
                {
                    result.Add(cri.Map.GetField((string)par));
                }
            }
            return result;
        }
    }
    /// <summary>
    /// Every non-Property parameter, strings included, is treated as a value for
    /// Dialect.ValueFormat rather than as a property name. Null is allowed.
    /// </summary>
    class DirectProperty : Property
    {
        internal override string GetPropertyExpression(Criterion criterion)
        {
            List<object> nPars = new List<object>();
            foreach (var par in parameters)
            {
                var type = par == null ? null : par.GetType();
                if (type != null && (type == typeof(Property) || type.BaseType == typeof(Property)))
                {
                    nPars.Add(((Property)par).GetPropertyExpression(criterion));
                }
                else
                {
                    nPars.Add(criterion.Dialect.ValueFormat(par));
                }
            }
            return string.Format(expression, nPars.ToArray());
        }
        public override List<Field> GetContainFields(Criterion cri)
        {
            // This reports no fields, even for nested Properties that name some.
            return new List<Field>();
        }
    }
}
