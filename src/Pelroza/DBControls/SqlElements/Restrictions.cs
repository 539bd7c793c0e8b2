using Pelroza.DBControls.SqlElements.Expressions;

namespace Pelroza.DBControls.SqlElements
{
    public static class Restrictions
    {
        #region 简单表达式
        /// <summary>
        /// 相等
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="value">比较值</param>
        /// <returns>Expression</returns>
        public static Expression EQ(object propertyExpression, object value)
        {
            return new SimpleExpression(propertyExpression, "=", value);
        }

        /// <summary>
        /// 大于
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="value">比较值</param>
        /// <returns>Expression</returns>
        public static Expression G(object propertyExpression, object value)
        {
            return new SimpleExpression(propertyExpression, ">", value);
        }

        /// <summary>
        /// 大于等于
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="value">比较值</param>
        /// <returns>Expression</returns>
        public static Expression GE(object propertyExpression, object value)
        {
            return new SimpleExpression(propertyExpression, ">=", value);
        }

        /// <summary>
        /// 小于
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="value">比较值</param>
        /// <returns>Expression</returns>
        public static Expression L(object propertyExpression, object value)
        {
            return new SimpleExpression(propertyExpression, "<", value);
        }

        /// <summary>
        /// 小于等于
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="value">比较值</param>
        /// <returns>Expression</returns>
        public static Expression LE(object propertyExpression, object value)
        {
            return new SimpleExpression(propertyExpression, "<=", value);
        }

        /// <summary>
        /// 不相等
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="value">比较值</param>
        /// <returns>Expression</returns>
        public static Expression NEQ(object propertyExpression, object value)
        {
            return new SimpleExpression(propertyExpression, "<>", value);
        }
        #endregion

        #region 相似查询

        /// <summary>
        /// 相似查询 
        /// </summary>
        /// <param name="propertyExpression"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Expression Like(object propertyExpression, object value)
        {
            return new LikeExpression(propertyExpression, LikeExpressionMode.Both, value);
        }

        /// <summary>
        /// 右相似查询 
        /// </summary>
        /// <param name="propertyExpression"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Expression LikeRight(object propertyExpression, object value)
        {
            return new LikeExpression(propertyExpression, LikeExpressionMode.Rigth, value);
        }

        /// <summary>
        /// 左相似查询 
        /// </summary>
        /// <param name="propertyExpression"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Expression LikeLeft(object propertyExpression, object value)
        {
            return new LikeExpression(propertyExpression, LikeExpressionMode.Left, value);
        }
        #endregion

        #region IN子句相关(用于批量数据筛选)

        /// <summary>
        /// IN子句相关
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="targetPropertyExpression">另一个Criterion中的属性表达式</param>
        /// <param name="targetCriterion">另一个Criterion</param>
        /// <returns></returns>
        public static Expression InCriterion(object propertyExpression, object targetPropertyExpression, Criterion targetCriterion)
        {
            return new InExpression(propertyExpression, targetPropertyExpression, targetCriterion);
        }

        /// <summary>
        /// 引用另一个criterion 的 NOT IN 子句
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="targetPropertyExpression">另一个Criterion中的属性表达式</param>
        /// <param name="targetCriterion">另一个Criterion</param>
        /// <returns></returns>
        public static Expression NotInCriterion(object propertyExpression, object targetPropertyExpression, Criterion targetCriterion)
        {
            InExpression returnValue = new InExpression(propertyExpression, targetPropertyExpression, targetCriterion);
            returnValue.IsNotIn = true;
            return returnValue;
        }

        /// <summary>
        /// 以指定序列进行范围筛选
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="valueRange">值序列</param>
        /// <returns></returns>
        public static Expression InRange(object propertyExpression, object[] valueRange)
        {
            return new InRangeExpression(propertyExpression, valueRange);
        }

        /// <summary>
        ///  以指定序列进行范围筛选,结果为NOT IN
        /// </summary>
        /// <param name="propertyExpression">属性表达式</param>
        /// <param name="valueRange">值序列</param>
        /// <returns></returns>
        public static Expression NotInRange(object propertyExpression, object[] valueRange)
        {
            InRangeExpression returnValue = new InRangeExpression(propertyExpression, valueRange);
            returnValue.IsNotIn = true;
            return returnValue;
        }
 
        #endregion

        #region OR组合
        /// <summary>
        /// OR组合,Desc: (ex1 or ex2)
        /// </summary>
        public static Expression OR(Expression ex1, Expression ex2)
        {
            return new OrExpression(ex1, ex2);
        }

        /// <summary>
        /// 返回 'or + Expression'，常用于与默认查询条件相组合，如：
        /// Crit.Add(Restrictions.EQ("name", "abc").
        ///     Add(Restrictions.OR(
        ///         Restrictions.EQ("age", 34)
        ///     ));
        /// 组合SQL: name='abc' or age=34
        /// </summary>
        public static Expression OR(Expression expression)
        {
            return new SingleOrExpression(expression);
        }

        #endregion

        #region 其他
        /// <summary>
        /// 为空 IS NULL
        /// </summary>
        /// <param name="PropertyExpression">属性表达式</param>
        /// <returns></returns>
        public static Expression IsNull(object PropertyExpression)
        {
            return new CustomExpression(Property.Format("{0} is null", PropertyExpression));
        }

        /// <summary>
        /// 不为空 IS NOT NULL
        /// </summary>
        /// <param name="PropertyExpression">属性表达式</param>
        /// <returns></returns>
        public static Expression IsNotNull(object PropertyExpression)
        {
            return new CustomExpression(Property.Format("{0} is not null", PropertyExpression));
        }

        /// <summary>
        /// 自定义的表达式
        /// </summary>
        /// <param name="Expression"></param>
        /// <returns></returns>
        public static Expression Custom(Property Expression)
        {
            return new CustomExpression(Expression);
        }

        #endregion        
    }
}
