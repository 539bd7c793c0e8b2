using Pelroza.Tests.Biz;
using Xunit;

namespace Pelroza.Tests
{
    public class InsertTests
    {
        [Fact]
        public void IdentityInsertIsReadBackByKey()
        {
            Configer configer = Db.Sqlite();
            Maps.Load(configer, Maps.SqliteTables, "Dept", Maps.Dept, "Emp", Maps.Emp);
            DeptAccess access = (DeptAccess)configer.CreateBusinessAccess("Dept");
            Dept dept = new Dept();
            dept.Name = "Sales";
            Assert.True(access.Insert(dept), access.LastError);
            Assert.True(dept.Id > 0);
            Dept read = access.Get(dept.Id, false);
            Assert.Equal("Sales", read.Name);
        }
    }
}
