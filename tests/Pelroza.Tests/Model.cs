/*
 * The business classes the test mappings describe, plus a generic access class that opens
 * BusinessAccess's protected queries to the tests. Each property matches a mapping name in Maps,
 * which the framework fills and reads. The small XxxAccess subclasses give each class the fixed
 * name under which it is mapped.
 */
using System;
using Pelroza.DataStruct;

namespace Pelroza.Tests.Biz
{
    public class Dept : Business
    {
        private int id;
        private string name;
        private Emp[] emps;

        public int Id { get { return id; } set { id = value; } }
        public string Name { get { return name; } set { name = value; } }
        public Emp[] Emps { get { return emps; } set { emps = value; } }
    }

    public class Emp : Business
    {
        private int id;
        private string name;
        private int deptId;
        private int managerId;
        private double salary;
        private DateTime hired;
        private Dept dept;
        private Emp[] reports;

        public int Id { get { return id; } set { id = value; } }
        public string Name { get { return name; } set { name = value; } }
        public int DeptId { get { return deptId; } set { deptId = value; } }
        public int ManagerId { get { return managerId; } set { managerId = value; } }
        public double Salary { get { return salary; } set { salary = value; } }
        public DateTime Hired { get { return hired; } set { hired = value; } }
        public Dept Dept { get { return dept; } set { dept = value; } }
        public Emp[] Reports { get { return reports; } set { reports = value; } }
    }

    public class Tag : Business
    {
        private string id;
        private string label;
        private byte[] data;

        public string Id { get { return id; } set { id = value; } }
        public string Label { get { return label; } set { label = value; } }
        public byte[] Data { get { return data; } set { data = value; } }
    }

    public class Item : Business
    {
        private int id;
        private string title;

        public int Id { get { return id; } set { id = value; } }
        public string Title { get { return title; } set { title = value; } }
    }

    /// <summary>
    /// A user's XxxAccess: exposes the protected queries of BusinessAccess.
    /// </summary>
    public class TestAccess<T> : BusinessAccess where T : Business
    {
        /// <summary>
        /// The access is bound to Db.Current, so a configer must be opened through Db before any
        /// access is built.
        /// </summary>
        public TestAccess(string className) : base(className, Db.Current) { }

        public T Get(object id, bool related)
        {
            // Looks up by the first primary key only; related asks for the many-to-one objects to
            // be filled too.
            return QueryOne<T>(new KeyPairs().Add(Map.GetFirstPrimaryKey().PropertyName, id), related);
        }

        public T[] List()
        {
            // Returns every row of the mapped table.
            return Query<T>();
        }

        public T[] ListRelated()
        {
            return QueryRelated<T>();
        }
    }

    /// <summary>
    /// A parameterless constructor that fixes the mapped class name.
    /// </summary>
    public class DeptAccess : TestAccess<Dept> { public DeptAccess() : base("Dept") { } }

    public class EmpAccess : TestAccess<Emp> { public EmpAccess() : base("Emp") { } }

    public class TagAccess : TestAccess<Tag> { public TagAccess() : base("Tag") { } }

    public class ItemAccess : TestAccess<Item> { public ItemAccess() : base("Item") { } }
}

namespace Pelroza.Tests.BizArchive
{
    /// <summary>
    /// A class of another namespace whose name begins with the business namespace's.
    /// </summary>
    public class OldItem : Business { }
}
