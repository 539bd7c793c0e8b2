/*
 * Runs one scenario against a MySQL-family configuration. It inserts a department, a boss, an
 * employee managed by that boss, and two items. It then reads the boss back with related data,
 * filters and pages employees through the shared Criterion, and finally cascade-deletes the
 * department. Each query step calls ResetCriterion first, because expressions, orders and paging
 * added to emps.Criterion stay on it between List calls.
 */
using System;
using System.Linq;
using Pelroza.DBControls.SqlElements;
using Pelroza.Sessions;
using Pelroza.Tests.Biz;
using Xunit;

namespace Pelroza.Tests
{
    public class MysqlTests
    {
        [Fact]
        public void MariaDbInsertsReadsPagesAndDeletesACascadeWithALoop()
        {
            Configer configer = Db.Mysql();
            Session session = Maps.Load(configer, Maps.MysqlTables, "Dept", Maps.Dept, "Emp", Maps.EmpWithReports, "Item", Maps.Item);
            DeptAccess depts = (DeptAccess)configer.CreateBusinessAccess("Dept");
            EmpAccess emps = (EmpAccess)configer.CreateBusinessAccess("Emp");
            ItemAccess items = (ItemAccess)configer.CreateBusinessAccess("Item");
            Dept dept = new Dept();
            dept.Name = "Sales";
            Assert.True(depts.Insert(dept), depts.LastError);
            Emp boss = new Emp();
            // The backslash and single quote must survive both the insert and the EQ lookup,
            // otherwise the search that expects a single row fails to match.
            boss.Name = @"C:\it's";
            boss.DeptId = dept.Id;
            boss.Hired = new DateTime(1990, 5, 6, 7, 8, 9);
            Assert.True(emps.Insert(boss), emps.LastError);
            Emp ann = new Emp();
            ann.Name = "Ann";
            ann.DeptId = dept.Id;
            ann.ManagerId = boss.Id;
            Assert.True(emps.Insert(ann), emps.LastError);
            for (int i = 0; i < 2; i++)
            {
                Item item = new Item();
                item.Title = "item" + i;
                Assert.True(items.Insert(item), items.LastError);
                // Item ids are expected to start at 1 and rise by one. After two inserts the
                // IdCounter row must read 3, so next_value holds the next id to hand out.
                Assert.Equal(i + 1, item.Id);
            }
            Assert.Equal(3, Convert.ToInt32(session.GetCellData("select next_value from IdCounter")));

            // Get is called with true, and the test expects the related Dept to be filled.
            Emp read = emps.Get(boss.Id, true);
            Assert.Equal(new DateTime(1990, 5, 6, 7, 8, 9), read.Hired);
            Assert.Equal("Sales", read.Dept.Name);
            emps.Criterion.AddExpression(Restrictions.EQ("Name", @"C:\it's")).AddExpression(Restrictions.EQ("Hired", read.Hired));
            Assert.Equal(boss.Id, emps.List().Single().Id);
            emps.ResetCriterion();
            // Ann was inserted after the boss, so descending Id gives Ann then boss. With one row
            // per page, page 2 is the boss and two rows make two pages.
            emps.Criterion.AddOrder(Order.Desc("Id")).SetPaging(1).SetCurrentPage(2);
            Assert.Equal(boss.Id, emps.List().Single().Id);
            Assert.Equal(2, emps.Criterion.PagingStruct.TotalPages);
            emps.ResetCriterion();
            // An empty InRange list must match nothing, while an empty NotInRange list at 56 must
            // match both employees.
            emps.Criterion.AddExpression(Restrictions.InRange("Id", new object[0]));
            Assert.Empty(emps.List());
            emps.ResetCriterion();
            emps.Criterion.AddExpression(Restrictions.NotInRange("Id", new object[0]));
            Assert.Equal(2, emps.List().Length);

            // The cascade is expected to remove the department's employees as well as the
            // department.
            Assert.True(depts.DeleteCascade(dept), depts.LastError);
            Assert.Equal(0L, Convert.ToInt64(session.GetCellData("select count(*) from Emp")));
            Assert.Empty(depts.List());
        }
    }
}
