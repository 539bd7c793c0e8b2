/*
 * Drives raw SQL through a Session on a SQLite Tag table. Statements are run with parameters,
 * inside plain and nested transactions, on failing and valid SQL, and with limits on the kept
 * statement history. The constructor builds a fresh configer and session that both tests share
 * through InsertTag and Count.
 */
using System;
using System.Data;
using System.IO;
using Pelroza.Sessions;
using Xunit;

namespace Pelroza.Tests
{
    public class SessionTests
    {
        private readonly Configer configer;
        private readonly Session session;

        public SessionTests()
        {
            configer = Db.Sqlite();
            session = Maps.Load(configer, Maps.SqliteTables, "Tag", Maps.Tag);
        }

        private long Count()
        {
            return Convert.ToInt64(session.GetCellData("select count(*) from Tag"));
        }

        private int InsertTag(string id, string label)
        {
            // The id goes straight into the SQL text, while the label is bound as @Label through
            // the Label field's map. Excute returns the affected row count, which the callers
            // expect to be 1.
            return session.Excute("insert into Tag(tag_id, label) values('" + id + "', @Label)",
                session.GetParameter(configer.GetMap("Tag").GetField("Label"), label));
        }

        [Fact]
        public void RunsSqlDirectlyInTransactionsAndKeepsTheLastStatements()
        {
            session.StartTransaction();
            Assert.Equal(1, InsertTag("a", "it's"));
            Assert.Equal(1, InsertTag("b", "two"));
            session.CommitTransaction();
            Assert.Equal(2L, Count());
            DataTable table = session.GetListData("select tag_id, label from Tag order by tag_id");
            Assert.Equal("it's", table.Rows[0]["label"]);
            Assert.Equal("b", table.Rows[1][0]);
            Assert.False(session.IsExistError);
            Assert.Equal("select tag_id, label from Tag order by tag_id", session.LastSqlList[session.LastSqlList.Count - 1]);
            // The history string ends each statement with \r\n, the last two being Count's query
            // and the list query.
            Assert.EndsWith("select count(*) from Tag\r\nselect tag_id, label from Tag order by tag_id\r\n", session.LastSqlListString);
        }

        [Fact]
        public void TransactionsNestRollBackAndErrorsAreKept()
        {
            session.StartTransaction();
            session.StartTransaction();
            InsertTag("a", "one");
            // Committing the inner level does not persist the insert, because the outer rollback
            // still discards it and the count stays 0.
            session.CommitTransaction();
            session.RollBackTransaction();
            Assert.Equal(0L, Count());
            session.StartTransaction();
            session.StartTransaction();
            InsertTag("a", "one");
            session.CommitTransaction();
            session.CommitTransaction();
            // After both levels commit, a further rollback leaves the row in place.
            session.RollBackTransaction();
            Assert.Equal(1L, Count());

            // A failing statement returns -2 instead of throwing, and sets IsExistError and
            // LastError. The reads that follow return null.
            Assert.Equal(-2, session.Excute("insert into Nope values(1)"));
            Assert.True(session.IsExistError);
            Assert.Contains("Nope", session.LastError);
            Assert.Null(session.GetListData("select * from Nope"));
            Assert.Null(session.GetCellData("select"));
            Count();
            // The next successful call clears IsExistError.
            Assert.False(session.IsExistError);

            string dir = Path.Combine(Path.GetTempPath(), "pelroza-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Session gone = Configer.CreateForSqlite(null, Path.Combine(dir, "gone.db")).SessionFactory.GetSession();
            // Deleting the directory before first use makes opening the database file fail. The
            // error is then reported through LastError.
            Directory.Delete(dir, true);
            Assert.Null(gone.GetCellData("select 1"));
            Assert.Contains("unable to open", gone.LastError);

            Configer buffered = Db.Sqlite();
            buffered.SqlListBuffer = 2;
            Session fresh = buffered.SessionFactory.GetSession();
            fresh.GetCellData("select 1");
            fresh.GetCellData("select 2");
            fresh.GetCellData("select 3");
            // SqlListBuffer 2 keeps only the two latest statements.
            Assert.Equal(new[] { "select 2", "select 3" }, fresh.LastSqlList);
            // The setting is changed on the configer after the session was created and still takes
            // effect, so select 4 is not recorded.
            buffered.IsSaveLastExecutedSql = false;
            fresh.GetCellData("select 4");
            Assert.Equal("select 2\r\nselect 3\r\n", fresh.LastSqlListString);
        }
    }
}
