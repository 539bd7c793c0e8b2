/*
 * Holds the mapping XML and table scripts the tests load. The Load helper runs the table SQL on a
 * fresh session and then registers each class and XML pair with the configer. It returns that
 * session, so tests can run raw SQL and read the statement log.
 */
using System.Collections.Generic;
using System.IO;
using Pelroza.Sessions;
using Xunit;

namespace Pelroza.Tests
{
    /// <summary>
    /// The test classes' mapping XML and tables.
    /// </summary>
    public static class Maps
    {
        public const string Namespace = "Pelroza.Tests.Biz";

        /// <summary>
        /// The mapping's id, property, set and many-to-one names must match the properties of the
        /// Biz classes, and each column must match the table scripts below.
        /// </summary>
        public const string Dept = @"<mapping><class table=""Dept"">
  <id name=""Id"" column=""dept_id"" type=""int"" length=""4""><genernator class=""identity"" /></id>
  <property name=""Name"" column=""dept_name"" type=""varchar"" length=""50"" />
  <set name=""Emps"" type=""Emp"" key=""Id"" targetKey=""DeptId"" />
</class></mapping>";

        /// <summary>
        /// The class element is left open, so callers can append sets before closing it, as Emp and
        /// the cascade test do.
        /// </summary>
        public const string EmpFields = @"<mapping><class table=""Emp"">
  <id name=""Id"" column=""emp_id"" type=""int"" length=""4""><genernator class=""identity"" /></id>
  <property name=""Name"" column=""emp_name"" type=""varchar"" length=""50"" />
  <property name=""DeptId"" column=""dept_id"" type=""int"" length=""4"" />
  <property name=""ManagerId"" column=""manager_id"" type=""int"" length=""4"" />
  <property name=""Salary"" column=""salary"" type=""double"" length=""8"" />
  <property name=""Hired"" column=""hired"" type=""datetime"" length=""8"" />
  <many-to-one name=""Dept"" type=""Dept"" key=""DeptId"" targetKey=""Id"" />";

        public const string Emp = EmpFields + "</class></mapping>";

        /// <summary>Emp with a set of its reports: the sets form a loop.</summary>
        public const string EmpWithReports = EmpFields + @"<set name=""Reports"" type=""Emp"" key=""Id"" targetKey=""ManagerId"" /></class></mapping>";

        /// <summary>A class with a composite key, which set "Pairs" of Emp reaches through B.</summary>
        public const string Pair = @"<mapping><class table=""Pair""><id name=""A"" column=""a"" type=""int"" length=""4"" />
<id name=""B"" column=""b"" type=""int"" length=""4"" /><property name=""C"" column=""c"" type=""int"" length=""4"" /></class></mapping>";

        /// <summary>
        /// The guid generator fills a 32-character string key.
        /// </summary>
        public const string Tag = @"<mapping><class table=""Tag"">
  <id name=""Id"" column=""tag_id"" type=""varchar"" length=""32""><genernator class=""guid"" /></id>
  <property name=""Label"" column=""label"" type=""varchar"" length=""50"" />
  <property name=""Data"" column=""data"" type=""blob"" length=""0"" />
</class></mapping>";

        /// <summary>
        /// The increment generator keeps its next id in the IdCounter row picked out by table and
        /// field name.
        /// </summary>
        public const string Item = @"<mapping><class table=""Item"">
  <id name=""Id"" column=""item_id"" type=""int"" length=""4"">
    <genernator class=""increment""><inc table-name=""IdCounter"" table-field=""table_name"" id-field=""id_field"" value-field=""next_value"" /></genernator>
  </id>
  <property name=""Title"" column=""title"" type=""varchar"" length=""50"" />
</class></mapping>";

        /// <summary>
        /// The salary check constraint is what makes the rollback in the save test fail. IdCounter
        /// is seeded with 1 for Item.
        /// </summary>
        public static readonly string[] SqliteTables = {
            "create table Dept(dept_id integer primary key autoincrement, dept_name varchar(50))",
            "create table Emp(emp_id integer primary key autoincrement, emp_name varchar(50), dept_id int, manager_id int, salary double check (salary >= 0), hired datetime)",
            "create table Tag(tag_id varchar(32) primary key, label varchar(50), data blob)",
            "create table Item(item_id int primary key, title varchar(50))",
            "create table IdCounter(table_name varchar(50), id_field varchar(50), next_value int)",
            "insert into IdCounter values('Item', 'item_id', 1)" };

        /// <summary>
        /// This script starts by dropping the tables, so it can run on an existing database; it
        /// makes no Tag table and no salary check.
        /// </summary>
        public static readonly string[] MysqlTables = {
            "drop table if exists Dept, Emp, Item, IdCounter",
            "create table Dept(dept_id int primary key auto_increment, dept_name varchar(50))",
            "create table Emp(emp_id int primary key auto_increment, emp_name varchar(50), dept_id int, manager_id int, salary double, hired datetime)",
            "create table Item(item_id int primary key, title varchar(50))",
            "create table IdCounter(table_name varchar(50), id_field varchar(50), next_value int)",
            "insert into IdCounter values('Item', 'item_id', 1)" };

        /// <summary>
        /// Makes the tables and loads the mappings given as class name, XML pairs.
        /// </summary>
        public static Session Load(Configer configer, string[] tables, params string[] classAndXml)
        {
            // The session runs each script statement and stops the test at the first statement
            // that reports an error.
            Session session = configer.SessionFactory.GetSession();
            foreach (string sql in tables)
            {
                session.Excute(sql);
                Assert.False(session.IsExistError, session.LastError);
            }
            // Arguments come in pairs, class name then XML, and the access class name is the class
            // name plus "Access".
            for (int i = 0; i < classAndXml.Length; i += 2)
            {
                configer.AddMappingByXml(Namespace, classAndXml[i], classAndXml[i] + "Access", classAndXml[i + 1]);
            }
            return session;
        }
    }
}
