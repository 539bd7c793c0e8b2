/*
 * Describes one join from a left Criterion to a right Criterion and renders it as a `join-type
 * table on ...` fragment. LeftJoin and InnerJoin create it, and AddKey adds equality pairs between
 * the two sides. AddLeftCondition and AddRightCondition collect extra filters that go into the ON
 * clause rather than the WHERE clause. ToFromSql reaches the left side through the right
 * criterion's RelationParent, which the constructor sets.
 */
using System.Collections.Generic;
using Pelroza.DBControls.SqlElements.Expressions;

namespace Pelroza.DBControls.SqlElements
{
    public class Relation
    {
        private List<RelationKeyPair> keyPairs = new List<RelationKeyPair>();

        /// <summary>
        /// The right-hand, joined criterion; its RelationParent is the left criterion.
        /// </summary>
        private Criterion criterion;

        /// <summary>
        /// Holds extra ON-clause filters for the left side; it is built on the left class with the
        /// left alias so its field prefixes match the joined query.
        /// </summary>
        private Criterion leftCondition;

        private Criterion rightCondition;

        private string joinType = "";

        internal Criterion Criterion
        {
            get { return criterion; }
        }

        internal List<RelationKeyPair> KeyPairs
        {
            get{ return keyPairs; }
        }

        /// <summary>
        /// 增加左条件(表连接时会作为from子句的一部分)
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public Relation AddLeftCondition(Expression expression)
        {
            leftCondition.AddExpression(expression);
            return this;
        }

        /// <summary>
        /// 增加右条件(表连接时会作为from子句的一部分)
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public Relation AddRightCondition(Expression expression)
        {
            rightCondition.AddExpression(expression);
            return this;
        }

        internal string JoinType
        {
            get { return joinType; }
        }
        

        private Relation() { }

        private Relation(Criterion leftCriterion, Criterion rightCriterion, string joinType)
        {
            rightCriterion.RelationParent = leftCriterion;
            criterion = rightCriterion;
            this.joinType = joinType;

            // New criteria are made from the session rather than reusing the caller's, so
            // conditions added here stay out of the outer query's own WHERE clause.
            this.leftCondition = leftCriterion.Session.CreateCriterion(leftCriterion.ClassName);
            this.leftCondition.RelationParent = leftCondition;
            this.leftCondition.AS(leftCriterion.NickName);
            
            this.rightCondition = criterion.Session.CreateCriterion(rightCriterion.ClassName);
            this.rightCondition.RelationParent = rightCriterion;
            this.rightCondition.AS(rightCriterion.NickName);
        }
        
        /// <summary>
        /// 增加一个Key对
        /// </summary>
        /// <param name="leftKey">左边的关联字段</param>
        /// <param name="rightKey">右边的关联字段</param>
        /// <returns></returns>
        public Relation AddKey(string leftKey, string rightKey)
        {
            keyPairs.Add(new RelationKeyPair(leftKey, rightKey));
            return this;
        }

        public string ToFromSql()
        {
            Criterion leftCriterion = criterion.RelationParent;

            Pelroza.DaoDialects.IDaoDialect dialect = criterion.Dialect;

            string relationSql = "";
            // Each key pair adds ` and left=right`, with each field prefixed by its own
            // criterion's prefix and quoted by the dialect.
            foreach (RelationKeyPair kp in keyPairs)
            {
                string leftKeyField = leftCriterion.GetPrefix() + dialect.FieldFormat(leftCriterion.GetFieldName(kp.LeftKey));
                string rightKeyField = criterion.GetPrefix() + dialect.FieldFormat(criterion.GetFieldName(kp.RightKey));
                relationSql += " and " + leftKeyField + "=" + rightKeyField;
            }
            string leftWhere = leftCondition.GetWhereSection();
            string rightWhere = rightCondition.GetWhereSection();
            if (leftWhere != "")
            {
                relationSql += " and " + leftWhere;
            }

            if (rightWhere != "")
            {
                relationSql += " and " + rightWhere;
            }

            // Every part was appended with a leading ` and ` (5 characters), so Substring(5)
            // removes the first one; with one key pair and no conditions the result is just
            // `left=right`.
            relationSql = relationSql == "" ? "" : relationSql.Substring(5);

            string tableExp = criterion.TableName;

            // With an alias the dialect builds `table alias`; otherwise only the table name is
            // formatted.
            if (criterion.NickName != "")
            {
                tableExp = dialect.TableWithNickName(tableExp, criterion.NickName);
            }
            else
            {
                tableExp = dialect.TableFormat(criterion.TableName);
            }

            relationSql = joinType + " " + tableExp + " on " + relationSql + ")";
            return relationSql;
        }

        /// <summary>
        /// Both factories pass the join keyword that ToFromSql places at the start of the fragment.
        /// </summary>
        internal static Relation LeftJoin(Criterion leftCriterion, Criterion rightCriterion)
        {
            return new Relation(leftCriterion, rightCriterion, "left join");
        }

        internal static Relation InnerJoin(Criterion leftCriterion, Criterion rightCriterion)
        {
            return new Relation(leftCriterion, rightCriterion, "inner join");
        }
    }
}
