/*
 * Tests of the Configer: connecting to SQLite and MySQL, loading mappings from a file, XML, a
 * folder and embedded resources, and creating businesses and accessors by class name. They also
 * check the exceptions and messages raised by bad mappings and bad configer use. Each test takes
 * its own configer from Db, so no mapping state is shared between tests.
 */
using System;
using System.IO;
using Pelroza.Exceptions;
using Pelroza.Mapping;
using Pelroza.Tests.Biz;
using Xunit;

namespace Pelroza.Tests
{
    public class ConfigerTests
    {
        [Fact]
        public void ConnectsToSqliteAndMariaDbAndReportsAFailedConnection()
        {
            Assert.Equal(1L, Convert.ToInt64(Db.Sqlite().SessionFactory.GetSession().GetCellData("select 1")));
            string file = Db.NewFile();
            // With a null provider path, the default SQLite provider is used. The database file
            // exists once a statement has run, and create table reports 0 rows affected.
            Configer byDefaultProvider = Configer.CreateForSqlite(null, file);
            Assert.Equal(0, byDefaultProvider.SessionFactory.GetSession().Excute("create table T(a int)"));
            Assert.True(File.Exists(file));
            // This needs a reachable MySQL server, as named by the PELROZA_MYSQL_* environment
            // settings or their fallbacks.
            Assert.Equal(1L, Convert.ToInt64(Db.Mysql().SessionFactory.GetSession().GetCellData("select 1")));

            // A failed login surfaces as PelrozaConfigerException, and its message names the user.
            PelrozaConfigerException ex = Assert.Throws<PelrozaConfigerException>(() => Configer.CreateForMysql(null,
                Db.Setting("PELROZA_MYSQL_HOST", "localhost"), Db.Setting("PELROZA_MYSQL_DB", "pelroza_test"), "pelroza_nobody", "wrong"));
            Assert.Contains("pelroza_nobody", ex.Message);
        }

        [Fact]
        public void LoadsMappingsFromFileXmlFolderAndResources()
        {
            Configer configer = Db.Sqlite();
            string dir = Path.Combine(Path.GetTempPath(), "pelroza-maps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string deptFile = Path.Combine(dir, "dept.xml");
            File.WriteAllText(deptFile, Maps.Dept);
            // Folder loading matches files named after the namespace, with dots as underscores,
            // followed by the class and "_mapping.xml".
            File.WriteAllText(Path.Combine(dir, "Pelroza_Tests_Biz_Item_mapping.xml"), Maps.Item);
            // This file's prefix begins with the business namespace's text but belongs to another
            // namespace. Map keys must not include it.
            File.WriteAllText(Path.Combine(dir, "Pelroza_Tests_BizArchive_OldItem_mapping.xml"), Maps.Item);

            configer.AddMapping(Maps.Namespace, "Dept", "DeptAccess", deptFile);
            configer.AddMappingByXml(Maps.Namespace, "Emp", "EmpAccess", Maps.Emp);
            configer.AddMappings(Maps.Namespace, dir);
            // Tag is loaded here, since no other source in this test gives it.
            configer.AddResourseMappings(Maps.Namespace);

            // Map keys are stored in lower case.
            Assert.Equal(new[] { "dept", "emp", "item", "tag" }, configer.Maps.Keys);
            // Lookups ignore case.
            Assert.Equal("Dept", configer.GetMap("DEPT").TableName);
            Assert.Equal("dept_name", configer.GetMap("Dept").GetField("Name").FieldName);
            Assert.IsType<IncGenerator>(configer.GetMap("Item").GetFirstPrimaryKey().IdGenerator);
            Assert.IsType<GuidGenerator>(configer.GetMap("Tag").GetField("Id").IdGenerator);
            Assert.Equal("Dept", configer.GetMap("Emp").GetManyToOne("Dept").Type);
            Assert.Equal("DeptId", configer.GetMap("Dept").GetSet("Emps").TargetKey);
        }

        [Fact]
        public void CreatesBusinessesAndAccessorsByClassName()
        {
            Configer configer = Db.Sqlite();
            Maps.Load(configer, Maps.SqliteTables, "Dept", Maps.Dept, "Emp", Maps.Emp);
            Assert.IsType<Emp>(configer.CreateBusiness("emp"));
            BusinessAccess access = configer.CreateBusinessAccess("Emp");
            Assert.IsType<EmpAccess>(access);
            Assert.Equal("Emp", access.Map.TableName);
        }

        [Fact]
        public void MappingAndConfigerErrorsThrowWithTheirMessages()
        {
            Configer configer = Db.Sqlite();
            MappingException noTable = Assert.Throws<MappingException>(() =>
                configer.AddMappingByXml(Maps.Namespace, "Dept", "DeptAccess", Maps.Dept.Replace("table=\"Dept\"", "table=\"\"")));
            Assert.Equal("TableName is null when load mapping", noTable.Message);
            MappingException badGenerator = Assert.Throws<MappingException>(() =>
                configer.AddMappingByXml(Maps.Namespace, "Dept", "DeptAccess", Maps.Dept.Replace("identity", "magic")));
            Assert.StartsWith("unknow genernator magic", badGenerator.Message);
            MappingException noFile = Assert.Throws<MappingException>(() =>
                configer.AddMapping(Maps.Namespace, "Dept", "DeptAccess", "/nonexistent/dept.xml"));
            Assert.Equal("Invalid mapping file path", noFile.Message);
            // The failed loads above add no map.
            Assert.Empty(configer.Maps);

            configer.AddMappingByXml(Maps.Namespace, "Dept", "DeptAccess", Maps.Dept);
            PelrozaConfigerException twice = Assert.Throws<PelrozaConfigerException>(() =>
                configer.AddMappingByXml(Maps.Namespace, "dept", "DeptAccess", Maps.Dept));
            Assert.Equal("Cannt add mapping when load!", twice.Message);
            PelrozaConfigerException unknown = Assert.Throws<PelrozaConfigerException>(() => configer.CreateBusinessAccess("Nope"));
            // The lookup failure is wrapped, and its message is on the inner exception.
            Assert.Equal("Get map fail when Nope", unknown.InnerException.Message);
            Assert.Throws<MappingException>(() => configer.GetMap("Dept").GetField("Nope"));

            // Both 101 and 0 read back as 10.
            configer.SqlListBuffer = 101;
            Assert.Equal(10, configer.SqlListBuffer);
            configer.SqlListBuffer = 0;
            Assert.Equal(10, configer.SqlListBuffer);
        }
    }
}
