/*
 * Integration tests for BusinessAccess inserts, reads, updates, saves, deletes and key counts,
 * each run against a fresh SQLite file. Open builds the configer and session, and must come before
 * Access, because the access constructors read Db.Current. Objects move from the NewEmp and
 * NewDept builders through the access methods into the tables. Results are then checked through
 * the access reads, raw SQL on the session, and the session's log of executed statements.
 */
using System;
using System.Linq;
using Pelroza.DBControls.SqlElements;
using Pelroza.Sessions;
using Pelroza.Tests.Biz;
using Xunit;

namespace Pelroza.Tests
{
    public class AccessTests
    {
        /// <summary>
        /// Both fields are replaced on every Open call. The session is the one Maps.Load returned,
        /// and its LastSqlList records the statements the access objects run.
        /// </summary>
        private Configer configer;
        private Session session;

        /// <summary>
        /// Each call gets a new database file, so a second Open inside one test starts from empty
        /// tables. The empMap argument picks which Emp mapping XML is loaded.
        /// </summary>
        private void Open(string empMap)
        {
            configer = Db.Sqlite();
            session = Maps.Load(configer, Maps.SqliteTables, "Dept", Maps.Dept, "Emp", empMap, "Tag", Maps.Tag, "Item", Maps.Item);
        }

        /// <summary>
        /// The cast fails unless the class name maps to an access of type T, as "Dept" maps to
        /// DeptAccess.
        /// </summary>
        private T Access<T>(string className) where T : BusinessAccess
        {
            return (T)configer.CreateBusinessAccess(className);
        }

        /// <summary>
        /// Hired is a fixed value, so a read-back can be compared with it exactly.
        /// </summary>
        private static Emp NewEmp(string name, int deptId, int managerId)
        {
            Emp emp = new Emp();
            emp.Name = name;
            emp.DeptId = deptId;
            emp.ManagerId = managerId;
            emp.Hired = new DateTime(1990, 5, 6, 7, 8, 9);
            return emp;
        }

        private static Dept NewDept(string name)
        {
            Dept dept = new Dept();
            dept.Name = name;
            return dept;
        }

        [Fact]
        public void InsertsWithEachGeneratorParametersAndValueSpecial()
        {
            Open(Maps.Emp);
            DeptAccess depts = Access<DeptAccess>("Dept");
            Dept dept = NewDept("Sales");
            Assert.True(depts.Insert(dept), depts.LastError);
            Assert.Equal(1, dept.Id);
            // With the identity generator, the insert leaves the key column out. The test checks
            // the statement logged just before the last one.
            Assert.DoesNotContain("dept_id", session.LastSqlList[session.LastSqlList.Count - 2]);
            // The trigger adds an "HR copy" row whenever "HR" is inserted. Sales is 1, HR is 2 and
            // the trigger's row is 3, so the id read back must be the inserted row's own 2.
            session.Excute("create trigger DeptCopy after insert on Dept when new.dept_name = 'HR' begin insert into Dept(dept_name) values('HR copy'); end");
            Dept hr = NewDept("HR");
            Assert.True(depts.Insert(hr), depts.LastError);
            Assert.Equal(2, hr.Id);

            TagAccess tags = Access<TagAccess>("Tag");
            Tag tag = new Tag();
            tag.Label = "it's";
            tag.Data = new byte[] { 0, 1, 2, 255 };
            Assert.True(tags.Insert(tag), tags.LastError);
            // The guid generator fills the string key with 32 characters.
            Assert.Equal(32, tag.Id.Length);
            Tag readTag = tags.Get(tag.Id, false);
            Assert.Equal("it's", readTag.Label);
            Assert.Equal(tag.Data, readTag.Data);

            ItemAccess items = Access<ItemAccess>("Item");
            Item first = new Item();
            first.Title = "first";
            Item second = new Item();
            second.Title = "second";
            Assert.True(items.Insert(first), items.LastError);
            Assert.True(items.Insert(second), items.LastError);
            // The increment generator reads its next value from the IdCounter row seeded with 1.
            // The two inserts take ids 1 and 2 and leave next_value at 3.
            Assert.Contains("from `IdCounter` where", session.LastSqlListString);
            Assert.Equal(new[] { 1, 2 }, items.List().Select(i => i.Id).OrderBy(i => i));
            Assert.Equal(3L, Convert.ToInt64(session.GetCellData("select next_value from IdCounter")));

            EmpAccess emps = Access<EmpAccess>("Emp");
            Emp emp = NewEmp("Ann", dept.Id, 0);
            // The ValueSpecial writes the SQL expression 21 * 2 into the salary column instead of
            // the object's value, so 42 is read back.
            Assert.True(emps.Insert(emp, new ValueSpecial("Salary", Property.DirectFormat("{0} * 2", 21))), emps.LastError);
            Assert.Equal(42.0, emps.Get(emp.Id, false).Salary);
        }

        [Fact]
        public void QueryOneReadsAnObjectAndJoinsItsParent()
        {
            Open(Maps.Emp);
            Dept dept = NewDept("Sales");
            Access<DeptAccess>("Dept").Insert(dept);
            EmpAccess emps = Access<EmpAccess>("Emp");
            Emp emp = NewEmp("Ann", dept.Id, 0);
            emp.Salary = 12.5;
            emps.Insert(emp);

            Emp plain = emps.Get(emp.Id, false);
            Assert.Equal("Ann", plain.Name);
            Assert.Equal(12.5, plain.Salary);
            Assert.Equal(new DateTime(1990, 5, 6, 7, 8, 9), plain.Hired);
            // Without related loading, the many-to-one Dept stays null. The indexer reads the raw
            // column by its column name.
            Assert.Null(plain.Dept);
            Assert.Equal("Ann", plain["emp_name"]);
            TagAccess tags = Access<TagAccess>("Tag");
            Tag bare = new Tag();
            bare.Label = "no data";
            tags.Insert(bare);
            // A blob column that was never set reads back as null.
            Assert.Null(tags.Get(bare.Id, false).Data);

            Emp related = emps.Get(emp.Id, true);
            Assert.Equal("Ann", related.Name);
            // With related set to true, Dept is filled through DeptId.
            Assert.Equal(dept.Id, related.Dept.Id);
            Assert.Equal("Sales", related.Dept.Name);
            // A key with no row gives null, not an exception.
            Assert.Null(emps.Get(99, false));
        }

        [Fact]
        public void QueryGetLoadsASet()
        {
            Open(Maps.Emp);
            DeptAccess depts = Access<DeptAccess>("Dept");
            Dept sales = NewDept("Sales");
            Dept hr = NewDept("HR");
            depts.Insert(sales);
            depts.Insert(hr);
            EmpAccess emps = Access<EmpAccess>("Emp");
            emps.Insert(NewEmp("Ann", sales.Id, 0));
            emps.Insert(NewEmp("Bob", sales.Id, 0));
            emps.Insert(NewEmp("Cid", hr.Id, 0));

            // The Emps set is filled with the rows whose DeptId equals sales.Id.
            Assert.True(depts.QueryGet<Emp>(sales, "Emps"), depts.LastError);
            Assert.Equal(new[] { "Ann", "Bob" }, sales.Emps.Select(e => e.Name).OrderBy(n => n));
            // The extra criterion narrows the set; HR's only employee is Cid, so the result is
            // empty.
            Assert.True(depts.QueryGet<Emp>(hr, "Emps", depts.Session.CreateCriterion("Emp").AddExpression(Restrictions.NEQ("Name", "Cid"))));
            Assert.Empty(hr.Emps);
        }

        [Fact]
        public void UpdateWritesChangedFieldsAndUpdateSpecialItsValues()
        {
            Open(Maps.Emp);
            EmpAccess emps = Access<EmpAccess>("Emp");
            Emp emp = NewEmp("Ann", 1, 0);
            emp.Salary = 10;
            emps.Insert(emp);
            Emp read = emps.Get(emp.Id, false);

            // An unchanged object writes nothing, so the last logged statement is still the select
            // from Get.
            Assert.True(emps.Update(read));
            Assert.StartsWith("select", session.LastSqlList.Last());
            read.Name = "Anna";
            Assert.True(emps.Update(read), emps.LastError);
            // Only the changed column is written, as a parameter, and the key goes in as a
            // literal.
            Assert.Equal("update `Emp` set `emp_name` = @Name where `emp_id` = '" + emp.Id + "'", session.LastSqlList.Last());
            read.Salary = 11;
            // UpdateSkip keeps salary at 10 despite the new 11. ManagerId becomes DeptId + 7 = 1 +
            // 7 = 8, computed in SQL.
            Assert.True(emps.Update(read, ValueSpecial.UpdateSkip("Salary"), new ValueSpecial("ManagerId", Property.Format("{0} + 7", "DeptId"))));
            Emp updated = emps.Get(emp.Id, false);
            Assert.Equal("Anna", updated.Name);
            Assert.Equal(10.0, updated.Salary);
            Assert.Equal(8, updated.ManagerId);

            // UpdateSpecial writes to every row the criterion matches, without loading any
            // objects.
            Assert.True(emps.UpdateSpecial(emps.CreateCriterion().AddExpression(Restrictions.EQ("Id", emp.Id)),
                ValueSpecial.SetNull("Hired"), new ValueSpecial("Name", "Bea")), emps.LastError);
            updated = emps.Get(emp.Id, false);
            Assert.Equal("Bea", updated.Name);
            // A column set to null reads back through the indexer as DBNull.Value.
            Assert.Equal(DBNull.Value, updated["hired"]);

            Emp nameless = NewEmp(null, 1, 0);
            emps.Insert(nameless);
            nameless.Salary = 5;
            // This object's Name is null and is set null explicitly. The changed salary must still
            // be written.
            Assert.True(emps.Update(nameless, ValueSpecial.SetNull("Name")), emps.LastError);
            Assert.Equal(5.0, emps.Get(nameless.Id, false).Salary);
        }

        [Fact]
        public void SaveWritesAGraphInOneTransaction()
        {
            Open(Maps.Emp);
            DeptAccess depts = Access<DeptAccess>("Dept");
            EmpAccess emps = Access<EmpAccess>("Emp");
            Dept dept = NewDept("Sales");
            dept.Emps = new[] { NewEmp("Ann", 0, 0), NewEmp("Bob", 0, 0) };
            // Saving the dept also inserts its Emps and gives them the dept's new Id as DeptId.
            Assert.True(depts.Save(dept), depts.LastError);
            Assert.Equal(2, emps.List().Count(e => e.DeptId == dept.Id));

            Emp cid = NewEmp("Cid", 0, 0);
            cid.Dept = NewDept("HR");
            // Saving an Emp whose Dept is new also inserts that Dept.
            Assert.True(emps.Save(cid), emps.LastError);
            Assert.Equal("HR", emps.Get(cid.Id, true).Dept.Name);
            cid.Name = "Cy";
            Assert.True(emps.Save(cid), emps.LastError);
            Assert.Equal("Cy", emps.Get(cid.Id, false).Name);
            Emp nameless = NewEmp(null, cid.DeptId, 0);
            // The first Save inserts and the second updates, since the object then has an Id. That
            // leaves Ann, Bob, Cid and the nameless Emp, so 4 rows.
            Assert.True(emps.Save(nameless), emps.LastError);
            nameless.Salary = 5;
            Assert.True(emps.Save(nameless), emps.LastError);
            Assert.Equal(5.0, emps.Get(nameless.Id, false).Salary);
            Assert.Equal(4, emps.List().Length);

            Dept broken = NewDept("Broken");
            Emp bad = NewEmp("Bad", 0, 0);
            bad.Salary = -1;
            broken.Emps = new[] { NewEmp("Good", 0, 0), bad };
            // Salary -1 breaks the table's check constraint. The whole save rolls back, including
            // the Broken dept and the Good employee, so the counts stay at 2 and 4.
            Assert.False(depts.Save(broken));
            Assert.Contains("constraint", depts.LastError);
            Assert.Equal(2, depts.List().Length);
            Assert.Equal(4, emps.List().Length);
        }

        [Fact]
        public void DeleteByKeyAndCascadeWithAndWithoutALoop()
        {
            Open(Maps.Emp);
            DeptAccess depts = Access<DeptAccess>("Dept");
            EmpAccess emps = Access<EmpAccess>("Emp");
            Dept sales = NewDept("Sales");
            sales.Emps = new[] { NewEmp("Ann", 0, 0), NewEmp("Bob", 0, 0) };
            depts.Save(sales);
            Dept hr = NewDept("HR");
            hr.Emps = new[] { NewEmp("Cid", 0, 0) };
            depts.Save(hr);

            // An Id of 0 counts as an empty key, and the delete is refused.
            Assert.False(emps.Delete(new Emp()));
            Assert.Equal("Primary key Id is empty!", emps.LastError);
            Assert.True(emps.Delete(sales.Emps[1]), emps.LastError);
            Assert.Equal(new[] { "Ann", "Cid" }, emps.List().Select(e => e.Name).OrderBy(n => n));
            // The cascade removes Sales and its remaining employee Ann; HR and Cid stay.
            Assert.True(depts.DeleteCascade(sales), depts.LastError);
            Assert.Equal("HR", depts.List().Single().Name);
            Assert.Equal("Cid", emps.List().Single().Name);

            // This second Open starts a new database. Emp now has the Pairs set, reached through
            // Pair.B, and the Reports set, which loops back to Emp through ManagerId.
            Open(Maps.EmpFields + @"<set name=""Pairs"" type=""Pair"" key=""Id"" targetKey=""B"" />
<set name=""Reports"" type=""Emp"" key=""Id"" targetKey=""ManagerId"" /></class></mapping>");
            Maps.Load(configer, new[] { "create table Pair(a int, b int, c int)" }, "Pair", Maps.Pair);
            depts = Access<DeptAccess>("Dept");
            emps = Access<EmpAccess>("Emp");
            sales = NewDept("Sales");
            depts.Insert(sales);
            hr = NewDept("HR");
            depts.Insert(hr);
            Emp boss = NewEmp("Boss", sales.Id, 0);
            emps.Insert(boss);
            Emp ann = NewEmp("Ann", sales.Id, boss.Id);
            emps.Insert(ann);
            Emp helper = NewEmp("Helper", hr.Id, boss.Id);
            emps.Insert(helper);
            emps.Insert(NewEmp("Sub", hr.Id, helper.Id));
            Emp other = NewEmp("Other", hr.Id, 0);
            emps.Insert(other);
            // The first Pair row points at Ann through b. The second has Ann only in a and points
            // at Other.
            session.Excute("insert into Pair values(7, " + ann.Id + ", 0)");
            session.Excute("insert into Pair values(" + ann.Id + ", " + other.Id + ", 0)");

            // The cascade deletes Sales, then Boss and Ann, then Boss's reports Helper and Sub,
            // even though they are in HR. Ann's pair with b = Ann goes too, and reaching Ann twice
            // does not loop.
            Assert.True(depts.DeleteCascade(sales), depts.LastError);
            Assert.Equal("HR", depts.List().Single().Name);
            Assert.Equal("Other", emps.List().Single().Name);
            // Only the pair whose b is Other is left.
            Assert.Equal((long)other.Id, Convert.ToInt64(session.GetCellData("select group_concat(b) from Pair")));
        }

        [Fact]
        public void IsExistCountsByKey()
        {
            Open(Maps.Emp);
            DeptAccess depts = Access<DeptAccess>("Dept");
            Dept dept = NewDept("Sales");
            depts.Insert(dept);
            // The result is the number of rows with the object's key, so changing Id to a missing
            // 99 gives 0.
            Assert.Equal(1, depts.IsExist(dept));
            dept.Id = 99;
            Assert.Equal(0, depts.IsExist(dept));
        }
    }
}
