/*
 * Checks the SQL that each database dialect writes for the same criterion: quoting, value formats,
 * like patterns, parameter prefixes, sequences and paging. The constructor builds a SQLite
 * database with 7 Pair rows and 7 Emp rows. The Sql helper switches the configer's dialect and
 * builds a criterion, so each assertion reflects the dialect set last. de-DE writes decimals with
 * a comma, so the expected dot in values shows the formatting does not follow the thread culture.
 */
using System;
using System.Globalization;
using System.Threading;
using Pelroza.DaoDialects;
using Pelroza.DBControls;
using Pelroza.DBControls.SqlElements;
using Pelroza.DBControls.SqlElements.Expressions;
using Pelroza.Exceptions;
using Pelroza.Sessions;
using Xunit;

namespace Pelroza.Tests
{
    /// <summary>
    /// Runs under a culture that writes dates and decimals in its own way: the SQL must not follow it.
    /// </summary>
    public class DialectTests : IDisposable
    {
        private readonly Configer configer;
        private readonly Session session;
        /// <summary>
        /// The culture is captured before the constructor changes it, so Dispose can put it back.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        public DialectTests()
        {
            // xUnit makes a new instance for every test and disposes it afterwards, so every test
            // runs under de-DE.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            configer = Db.Sqlite();
            session = Maps.Load(configer, Maps.SqliteTables, "Dept", Maps.Dept, "Emp", Maps.Emp, "Pair", Maps.Pair);
            session.Excute("create table Pair(a int, b int, c int)");
            // The row counts matter: the SQLite paging result and the derived numbers in the MSSQL
            // and Oracle paging SQL depend on 7 rows.
            for (int i = 0; i < 7; i++)
            {
                session.Excute("insert into Pair values(" + i + ", 0, 0)");
                session.Excute("insert into Emp(emp_name) values('e" + i + "')");
            }
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }

        private string Sql(IDaoDialect dialect, string className, bool byName, int page)
        {
            // The dialect is set on the configer before the criterion is created. It stays set
            // afterwards, so later ToSql calls use it too.
            configer.Dialect = dialect;
            Criterion criterion = session.CreateCriterion(className);
            if (byName)
            {
                criterion.AddExpression(Restrictions.EQ("Name", "O'Neil")).AddOrder(Order.Asc("Id"));
            }
            if (page > 0)
            {
                // The page size is 3 rows, and pages count from 1.
                criterion.SetPaging(3).SetCurrentPage((uint)page);
            }
            return criterion.ToSql();
        }

        [Fact]
        public void EachDialectWritesItsOwnSql()
        {
            Assert.Equal("select * from `Emp` where `emp_name` = 'O''Neil'   order by `emp_id` asc", Sql(new Sqlite3Dialect(), "Emp", true, 0));
            Assert.Equal("select * from `Emp` where `emp_name` = 'O''Neil'   order by `emp_id` asc", Sql(new MySqlDialect(), "Emp", true, 0));
            Assert.Equal("select * from [Emp] where [emp_name] = 'O''Neil'   order by [emp_id] asc", Sql(new MssqlDialect(), "Emp", true, 0));
            Assert.Equal("select * from \"Emp\" where \"emp_name\" = 'O''Neil'   order by \"emp_id\" asc", Sql(new OracleDialect(), "Emp", true, 0));
            // The Access dialect lists the mapped columns instead of using *.
            Assert.Equal("select [dept_id],[hired],[emp_id],[manager_id],[emp_name],[salary] from [Emp] where [emp_name] = 'O''Neil'   order by [emp_id] asc",
                Sql(new AccessDialect(), "Emp", true, 0));
            // The SQLite text also runs, and it matches no row, since no employee is named O'Neil.
            Assert.Equal(0, session.GetListData(Sql(new Sqlite3Dialect(), "Emp", true, 0)).Rows.Count);
        }

        [Fact]
        public void DialectsFormatValuesLikeMarksSequencesAndParameters()
        {
            IDaoDialect[] dialects = { new Sqlite3Dialect(), new MySqlDialect(), new MssqlDialect(), new OracleDialect(), new AccessDialect() };
            string[] nulls = { "NULL", "NULL", "NULL", "NULL", "null" };
            string[] prefixes = { "@", "?", "@", ":", "@" };
            for (int i = 0; i < dialects.Length; i++)
            {
                IDaoDialect dialect = dialects[i];
                // Every dialect writes 2.5 with a dot, despite the de-DE culture. Only Access
                // leaves it unquoted.
                Assert.Equal(dialect is AccessDialect ? "2.5" : "'2.5'", dialect.ValueFormat(2.5));
                Assert.Equal(nulls[i], dialect.ValueFormat(null));
                // DateTime.MinValue is written as null.
                Assert.Equal("null", dialect.ValueFormat(DateTime.MinValue));
                Assert.Equal("'it''s'", dialect.ValueFormat("it's"));
                Assert.Equal("'a%'", dialect.LikeSearchMark("a", LikeExpressionMode.Rigth));
                Assert.Equal("'%a'", dialect.LikeSearchMark("a", LikeExpressionMode.Left));
                Assert.Equal("'%a%'", dialect.LikeSearchMark("a", LikeExpressionMode.Both));
                Assert.Equal(prefixes[i], dialect.GetParamerterPrefix());
                if (dialect is OracleDialect)
                {
                    Assert.Equal("select S1.nextval from dual", dialect.GetSequenceValueSql(null, "S1"));
                }
                else
                {
                    Assert.Throws<NotSupportedException>(() => dialect.GetSequenceValueSql(null, "S1"));
                }
            }
            DateTime date = new DateTime(1990, 5, 6, 7, 8, 9);
            Assert.Equal("'1990-05-06 07:08:09'", new Sqlite3Dialect().ValueFormat(date));
            Assert.Equal("'1990-05-06 07:08:09'", new MySqlDialect().ValueFormat(date));
            Assert.Equal("to_date('1990-05-06 07:08:09', 'yyyy-mm-dd hh24:mi:ss')", new OracleDialect().ValueFormat(date));
            Assert.Equal("'05/06/1990 07:08:09'", new MssqlDialect().ValueFormat(date));
            Assert.Equal("#05/06/1990 07:08:09#", new AccessDialect().ValueFormat(date));
            // MySQL doubles backslashes, while SQLite keeps a single one.
            Assert.Equal(@"'C:\\dir'", new MySqlDialect().ValueFormat(@"C:\dir"));
            Assert.Equal(@"'C:\dir'", new Sqlite3Dialect().ValueFormat(@"C:\dir"));
            Assert.Equal("12", new AccessDialect().ValueFormat(12));
        }

        [Fact]
        public void DialectsPageInTheirOwnWay()
        {
            // Page 2 skips (2 - 1) * 3 = 3 rows and takes 3. Of the 7 rows, that is rows 4 to 6.
            Assert.Equal("select * from `Emp`   limit 3,3", Sql(new Sqlite3Dialect(), "Emp", false, 2));
            Assert.Equal(3, session.GetListData(Sql(new Sqlite3Dialect(), "Emp", false, 2)).Rows.Count);
            Assert.Equal("select * from `Emp` where `emp_name` = 'O''Neil'   order by `emp_id` asc limit 3,3", Sql(new MySqlDialect(), "Emp", true, 2));
            Assert.Equal("select top 3 * from [Emp] where [emp_name] = 'O''Neil' and [emp_id] not in ( select top 3 [emp_id] from [Emp] where [emp_name] = 'O''Neil'   order by [emp_id] asc) order by [emp_id] asc",
                Sql(new MssqlDialect(), "Emp", true, 2));
            Assert.Equal("select top 3 [dept_id],[hired],[emp_id],[manager_id],[emp_name],[salary] from [Emp] where [emp_name] = 'O''Neil'   order by [emp_id] asc",
                Sql(new AccessDialect(), "Emp", true, 1));
            // With no order, Access pages by keeping out the first page's keys. That works here
            // because Emp has a single key.
            Assert.Equal("select top 3 [dept_id],[hired],[emp_id],[manager_id],[emp_name],[salary] from [Emp] where [emp_id] not in ( select top 3 [emp_id] from [Emp])",
                Sql(new AccessDialect(), "Emp", false, 2));
            Criterion byEmp = session.CreateCriterion("Emp").AddProjection(Projection.Add("Id"));
            byEmp.SetGroup("Id");
            byEmp.SetPaging(3).SetCurrentPage(2);
            // The dialect here is still Access from the last Sql call. Both the inner and the
            // outer query keep the group by.
            Assert.Equal("select top 3 [emp_id] from [Emp] where [emp_id] not in ( select top 3 [emp_id] from [Emp] group by [emp_id]) group by [emp_id]", byEmp.ToSql());

            configer.Dialect = new MssqlDialect();
            Assert.Equal("select top 3 [emp_id] from [Emp] where [emp_id] not in ( select top 3 [emp_id] from [Emp] group by [emp_id] ) group by [emp_id]", byEmp.ToSql());
            Criterion pairs = session.CreateCriterion("Pair").AddOrder(Order.Desc("C")).AddOrder(Order.Asc("A"));
            pairs.SetPaging(3).SetCurrentPage(2);
            // Pair has a composite key, so MSSQL reverses the order inside. Top 4 is the 7 rows
            // less the 3 of page 1, so the inner query holds rows 4 to 7. The outer top 3 keeps
            // rows 4 to 6, in the asked order, through the aliased order columns.
            Assert.Equal("select top 3 * from (select top 4 *,[c] as [tmp_order_colummn0],[a] as [tmp_order_colummn1] from [Pair]   order by [c] asc,[a] desc) as [tmp]"
                + " order by [tmp_order_colummn0] desc,[tmp_order_colummn1] asc", pairs.ToSql());
            foreach (IDaoDialect dialect in new IDaoDialect[] { new MssqlDialect(), new AccessDialect() })
            {
                // With a composite key and no order, MSSQL and Access cannot page, and they throw.
                SqlException noOrder = Assert.Throws<SqlException>(() => Sql(dialect, "Pair", false, 2));
                Assert.StartsWith("Sql server 2000 has no good way of paging", noOrder.Message);
            }

            // Page 3 starts at row (3 - 1) * 3 + 1 = 7. Its end is also 7, as the 7 Emp rows stop
            // there.
            Assert.Equal("SELECT x.* from ( SELECT z.*,rownum table_row_num from(  select * from \"Emp\"  ) z  where rownum<= 7) x   where x.table_row_num >= 7",
                Sql(new OracleDialect(), "Emp", false, 3));
        }
    }
}
