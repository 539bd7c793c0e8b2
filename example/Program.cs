/*
 * Runs a small demo of the data-access layer against SQLite, or against MySQL/MariaDB when
 * PELROZA_MYSQL_HOST is set. Main assigns the static Configer, creates the Note table, registers
 * the mapping file and only then builds a NoteAccess, whose constructor reads Program.Configer. It
 * inserts two notes, lists them with a filter and descending order, updates one, deletes the
 * other, lists again and prints the recorded SQL.
 */
using System;
using System.IO;
using Pelroza.DataStruct;
using Pelroza.DBControls.SqlElements;

namespace Pelroza.Example
{
    /// <summary>
    /// A business class: one property a column.
    /// </summary>
    public class Note : Business
    {
        private int id;
        private string title;
        private int stars;

        public int Id { get { return id; } set { id = value; } }
        public string Title { get { return title; } set { title = value; } }
        public int Stars { get { return stars; } set { stars = value; } }
    }

    /// <summary>
    /// Its accessor, made by Configer.CreateBusinessAccess("Note").
    /// </summary>
    public class NoteAccess : BusinessAccess
    {
        /// <summary>
        /// Reads the static Program.Configer when constructed, so it gets null if built before Main
        /// assigns that field.
        /// </summary>
        public NoteAccess() : base("Note", Program.Configer) { }

        public Note Get(int id)
        {
            return QueryOne<Note>(new KeyPairs().Add("Id", id), false);
        }

        public Note[] List()
        {
            return Query<Note>();
        }
    }

    public static class Program
    {
        /// <summary>
        /// Shared by Main and every NoteAccess instance, and set once per run in Main.
        /// </summary>
        public static Configer Configer;

        public static void Main()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string host = Environment.GetEnvironmentVariable("PELROZA_MYSQL_HOST");
            string create;
            if (string.IsNullOrEmpty(host))
            {
                // The GUID in "N" format is 32 hex digits without hyphens, so each run gets a new,
                // empty database file and no old table needs dropping.
                string file = Path.Combine(Path.GetTempPath(), "pelroza-example-" + Guid.NewGuid().ToString("N") + ".db");
                Configer = Configer.CreateForSqlite(Path.Combine(dir, "System.Data.SQLite.dll"), file);
                create = "create table Note(note_id integer primary key autoincrement, title varchar(100), stars int)";
                Console.WriteLine("SQLite file: " + file);
            }
            else
            {
                Configer = Configer.CreateForMysql(Path.Combine(dir, "MySql.Data.dll"), host, Setting("PELROZA_MYSQL_DB", "pelroza_test"),
                    Setting("PELROZA_MYSQL_USER", "pelroza"), Setting("PELROZA_MYSQL_PASSWORD", "pelroza"));
                // Only this branch drops the table, because the server database outlives the run
                // and a leftover Note table would make the create fail.
                Configer.SessionFactory.GetSession().Excute("drop table if exists Note");
                create = "create table Note(note_id int primary key auto_increment, title varchar(100), stars int)";
                Console.WriteLine("MariaDB on " + host);
            }
            // Runs in both branches, before the mapping is added and before any accessor touches
            // the table.
            Configer.SessionFactory.GetSession().Excute(create);
            Configer.AddMapping("Pelroza.Example", "Note", "NoteAccess", Path.Combine(dir, "Note_mapping.xml"));

            NoteAccess access = (NoteAccess)Configer.CreateBusinessAccess("Note");
            Note first = new Note();
            first.Title = "Buy milk";
            first.Stars = 2;
            Note second = new Note();
            second.Title = "Write the report";
            second.Stars = 5;
            // The || short-circuits: if the first insert fails, the second is never tried and the
            // accessor's LastError text becomes the exception message.
            if (!access.Insert(first) || !access.Insert(second))
            {
                throw new Exception(access.LastError);
            }

            access.Criterion.AddExpression(Restrictions.GE("Stars", 1)).AddOrder(Order.Desc("Stars"));
            Print("Query, stars >= 1, by stars desc:", access.List());

            Note note = access.Get(first.Id);
            note.Stars = 4;
            access.Update(note);
            access.Delete(second);
            // Called before the second listing, after the filter and order added to the criterion
            // earlier.
            access.ResetCriterion();
            Print("After an update of #" + first.Id + " and a delete of #" + second.Id + ":", access.List());

            Console.WriteLine("Last SQL:");
            Console.Write(access.Session.LastSqlListString);
        }

        private static void Print(string heading, Note[] notes)
        {
            Console.WriteLine(heading);
            foreach (Note note in notes)
            {
                Console.WriteLine("  #" + note.Id + " " + note.Title + " (" + note.Stars + " stars)");
            }
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            // A variable that is unset or empty gives the fallback, e.g. no PELROZA_MYSQL_DB
            // yields "pelroza_test".
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
