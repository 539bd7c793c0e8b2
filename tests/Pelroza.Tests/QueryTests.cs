/*
 * Checks how a Criterion builds SQL against a seeded SQLite database. The constructor inserts two
 * departments and four employees. Ids then applies expressions to the shared EmpAccess criterion,
 * orders by Id and returns the matching ids, so each assertion compares a fixed, ordered array.
 * The first test walks every restriction kind, then related loading, grouped projections with
 * having, left and inner joins, and paging. The second pins down the rules for group by, leading
 * or expressions, and column prefixes once a join is present.
 */
using System;
using System.Data;
using System.Linq;
using Pelroza.DBControls;
using Pelroza.DBControls.SqlElements;
using Pelroza.DBControls.SqlElements.Expressions;
using Pelroza.Exceptions;
using Pelroza.Sessions;
using Pelroza.Tests.Biz;
using Xunit;

namespace Pelroza.Tests
{
    public class QueryTests
    {
        private readonly Session session;
        private readonly EmpAccess emps;

        /// <summary>
        /// Sales (1): Ann 10, Bob 20; HR (2): Cid 30, Dan 40 (hired unknown).
        /// </summary>
        public QueryTests()
        {
            Configer configer = Db.Sqlite();
            session = Maps.Load(configer, Maps.SqliteTables, "Dept", Maps.Dept, "Emp", Maps.Emp);
            DeptAccess depts = (DeptAccess)configer.CreateBusinessAccess("Dept");
            emps = (EmpAccess)configer.CreateBusinessAccess("Emp");
            string[] names = { "Ann", "Bob", "Cid", "Dan" };
            foreach (string deptName in new[] { "Sales", "HR" })
            {
                Dept dept = new Dept();
                dept.Name = deptName;
                depts.Insert(dept);
            }
            for (int i = 0; i < names.Length; i++)
            {
                Emp emp = new Emp();
                emp.Name = names[i];
                // Integer division puts i 0 and 1 in dept 1 (Sales) and i 2 and 3 in dept 2 (HR),
                // matching the insert order of the departments. Salaries come out as 10, 20, 30
                // and 40.
                emp.DeptId = i / 2 + 1;
                emp.Salary = (i + 1) * 10;
                // Dan gets DateTime.MinValue, and the IsNull check expects only Dan, so that value
                // is stored as null.
                emp.Hired = i == 3 ? DateTime.MinValue : new DateTime(2000 + i, 1, 1);
                Assert.True(emps.Insert(emp), emps.LastError);
            }
        }

        private int[] Ids(params Expression[] expressions)
        {
            // The reset is needed because each call reuses one Criterion, and leftover expressions
            // would narrow the next query.
            emps.ResetCriterion();
            foreach (Expression expression in expressions)
            {
                emps.Criterion.AddExpression(expression);
            }
            emps.Criterion.AddOrder(Order.Asc("Id"));
            return emps.List().Select(e => e.Id).ToArray();
        }

        private Criterion DeptNamed(string name)
        {
            // Serves both as the subquery for InCriterion and NotInCriterion and as the joined
            // side in the inner join.
            return session.CreateCriterion("Dept").AddExpression(Restrictions.EQ("Name", name));
        }

        [Fact]
        public void QueriesListsWithRestrictionsOrdersProjectionsJoinsAndPaging()
        {
            Assert.Equal(new[] { 2 }, Ids(Restrictions.EQ("Name", "Bob")));
            Assert.Equal(new[] { 3, 4 }, Ids(Restrictions.G("Salary", 20)));
            Assert.Equal(new[] { 2, 3, 4 }, Ids(Restrictions.GE("Salary", 20)));
            Assert.Equal(new[] { 1 }, Ids(Restrictions.L("Salary", 20)));
            Assert.Equal(new[] { 1, 2 }, Ids(Restrictions.LE("Salary", 20)));
            Assert.Equal(new[] { 1, 3, 4 }, Ids(Restrictions.NEQ("Name", "Bob")));
            // Like matches "n" anywhere (Ann, Dan). LikeLeft matches names ending in it (also Ann,
            // Dan), and LikeRight matches names starting with "A" (only Ann).
            Assert.Equal(new[] { 1, 4 }, Ids(Restrictions.Like("Name", "n")));
            Assert.Equal(new[] { 1, 4 }, Ids(Restrictions.LikeLeft("Name", "n")));
            Assert.Equal(new[] { 1 }, Ids(Restrictions.LikeRight("Name", "A")));
            Assert.Equal(new[] { 1, 3 }, Ids(Restrictions.InRange("Name", new object[] { "Ann", "Cid" })));
            Assert.Equal(new[] { 2, 4 }, Ids(Restrictions.NotInRange("Name", new object[] { "Ann", "Cid" })));
            // The Dept subquery yields the Id of HR (2), so DeptId in it selects Cid and Dan.
            Assert.Equal(new[] { 3, 4 }, Ids(Restrictions.InCriterion("DeptId", "Id", DeptNamed("HR"))));
            Assert.Equal(new[] { 1, 2 }, Ids(Restrictions.NotInCriterion("DeptId", "Id", DeptNamed("HR"))));
            Assert.Equal(new[] { 1, 4 }, Ids(Restrictions.OR(Restrictions.EQ("Name", "Ann"), Restrictions.EQ("Name", "Dan"))));
            // An OR added after a first expression joins to it with or, so this gives Ann or Dan
            // rather than an and.
            Assert.Equal(new[] { 1, 4 }, Ids(Restrictions.EQ("Name", "Ann"), Restrictions.OR(Restrictions.EQ("Name", "Dan"))));
            Assert.Equal(new[] { 4 }, Ids(Restrictions.IsNull("Hired")));
            Assert.Equal(new[] { 1, 2, 3 }, Ids(Restrictions.IsNotNull("Hired")));
            // Format puts the mapped column for {0}. The test expects only salaries 30 and 40 to
            // satisfy value * 2 > 50.
            Assert.Equal(new[] { 3, 4 }, Ids(Restrictions.Custom(Property.Format("{0} * 2 > 50", "Salary"))));
            // With a null argument, the test expects the resulting condition to hold for all four
            // rows.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Ids(Restrictions.Custom(Property.DirectFormat("{0} is null", new object[] { null }))));

            emps.ResetCriterion();
            emps.Criterion.AddOrder(Order.Desc("Salary"));
            Emp[] related = emps.ListRelated();
            Assert.Equal(new[] { "Dan", "Cid", "Bob", "Ann" }, related.Select(e => e.Name));
            // ListRelated is expected to fill each Emp's Dept in the same descending-salary order.
            Assert.Equal(new[] { "HR", "HR", "Sales", "Sales" }, related.Select(e => e.Dept.Name));

            Criterion totals = session.CreateCriterion("Emp").AddProjection(Projection.Add("DeptId").AS("dept"))
                .AddProjection(Projection.Count().AS("n")).AddProjection(Projection.Max("Salary").AS("top"))
                .AddProjection(Projection.Min("Salary").AS("low")).AddProjection(Projection.Sum("Salary").AS("total"))
                .AddProjection(Projection.Avg("Salary").AS("mean"));
            // Grouping by DeptId gives Sales a salary sum of 30 and HR a sum of 70. Only HR passes
            // sum > 35, so one row remains.
            totals.SetGroup("DeptId").AddHavingExpression(totals, Restrictions.Custom(Property.Format("sum({0}) > 35", "Salary")));
            totals.SetPaging(5);
            DataRow hr = session.GetListData(totals.ToSql()).Rows.Cast<DataRow>().Single();
            // Columns follow projection order: dept 2, count 2, max 40, min 30, sum 70, and avg 70
            // / 2 = 35.
            Assert.Equal(new[] { 2.0, 2, 40, 30, 70, 35 }, hr.ItemArray.Select(Convert.ToDouble));
            // TotalRecords counts the grouped rows after having, not the employee rows.
            Assert.Equal(1, totals.PagingStruct.TotalRecords);

            Criterion join = session.CreateCriterion("Emp").AddProjection(Projection.Add("Name").AS("emp")).AddOrder(Order.Asc("Id"));
            // The left join keeps all four employees. Only Bob has salary over 15 and a department
            // other than HR, so only his row gets "Sales"; Ann fails the salary test, and Cid and
            // Dan are in HR.
            join.AddLeftJoinRelation(session.CreateCriterion("Dept").AddProjection(Projection.Add("Name").AS("dept")))
                .AddKey("DeptId", "Id").AddLeftCondition(Restrictions.G("Salary", 15)).AddRightCondition(Restrictions.NEQ("Name", "HR"));
            Assert.Equal(new object[] { DBNull.Value, "Sales", DBNull.Value, DBNull.Value },
                session.GetListData(join.ToSql()).Rows.Cast<DataRow>().Select(r => r["dept"]));
            Criterion inner = session.CreateCriterion("Emp").AddProjection(Projection.Add("Name"));
            inner.AddInnerJoinRelation(DeptNamed("HR").AS("d")).AddKey("DeptId", "Id");
            // The inner join gives no row order, so names are sorted before comparing.
            Assert.Equal(new object[] { "Cid", "Dan" }, session.GetListData(inner.ToSql()).Rows.Cast<DataRow>().Select(r => r[0]).OrderBy(n => n));

            emps.ResetCriterion();
            // With three rows per page, page 2 holds only the fourth employee, Dan. Four records
            // make two pages.
            emps.Criterion.AddOrder(Order.Asc("Id")).SetPaging(3).SetCurrentPage(2);
            Assert.Equal(new[] { "Dan" }, emps.List().Select(e => e.Name));
            Assert.Equal(4, emps.Criterion.PagingStruct.TotalRecords);
            Assert.Equal(2, emps.Criterion.PagingStruct.TotalPages);
        }

        [Fact]
        public void CriterionRulesForGroupsLeadingOrAndJoinPrefixes()
        {
            Criterion criterion = session.CreateCriterion("Emp");
            criterion.SetGroup("DeptId");
            SqlException twice = Assert.Throws<SqlException>(() => criterion.SetGroup("Name"));
            Assert.Equal("You can't have more than one group by criterion!", twice.Message);
            Criterion parent = session.CreateCriterion("Dept");
            parent.AddInnerJoinRelation(criterion).AddKey("Id", "DeptId");
            // A parent whose joined criterion already has a group is also expected to reject
            // SetGroup.
            Assert.Throws<SqlException>(() => parent.SetGroup("Id"));

            Assert.Equal(new[] { 2, 3 }, Ids(Restrictions.OR(Restrictions.EQ("Name", "Bob")), Restrictions.OR(Restrictions.EQ("Name", "Cid"))));
            // When every expression is an OR, the first one loses its leading or. Name also maps
            // to emp_name and values are quoted.
            Assert.Equal("`emp_name` = 'Bob' or `emp_name` = 'Cid'", emps.Criterion.GetWhereSection());

            Criterion prefixed = session.CreateCriterion("Emp").AddProjection(Projection.Add("Name"))
                .AddExpression(Restrictions.EQ("Salary", 10)).AddOrder(Order.Asc("Id"));
            prefixed.AddInnerJoinRelation(session.CreateCriterion("Dept").AS("d").AddExpression(Restrictions.EQ("Name", "Sales"))).AddKey("DeptId", "Id");
            // With a join, every column gets a table or alias prefix. Both sides' where
            // expressions are joined with and, the joined side adds d.*, and the number 10 is
            // written quoted.
            Assert.Equal("select `Emp`.`emp_name`,`d`.* from (`Emp` inner join `Dept` as `d` on `Emp`.`dept_id`=`d`.`dept_id`)"
                + " where `Emp`.`salary` = '10' and `d`.`dept_name` = 'Sales'   order by `Emp`.`emp_id` asc", prefixed.ToSql());
            Assert.Equal("Ann", session.GetListData(prefixed.ToSql()).Rows[0][0]);
        }
    }
}
