/*
 * Holds settings for key generation on insert: a base type and four subtypes that contain no
 * generation logic. IncGenerator names a counter table and its table, id and value columns.
 * SeqGenerator names a sequence. GuidGenerator and IdentityGenenator carry no data, so only their
 * type tells them apart.
 */
using Pelroza.Exceptions;
using System.Data.SqlTypes;

namespace Pelroza.Mapping
{
    public class Generator
    {
        public Generator()
        {
        }
    }

    /// <summary>
    /// only for insert
    /// </summary>
    public class IncGenerator : Generator
    {
        private string incTableName = "";
        private string tableField = "";
        private string idField = "";
        private string valueField = "";

        public string IncTableName
        {
            get { return incTableName; }
            set { incTableName = value; }
        }
        public string TableField
        {
            get { return tableField; }
            set { tableField = value; }
        }
        public string IdField
        {
            get { return idField; }
            set { idField = value; }
        }
        public string ValueField
        {
            get { return valueField; }
            set { valueField = value; }
        }

        /// <summary>
        /// The internal constructor sets all four names at once, while the public setters still
        /// allow each one to be changed later.
        /// </summary>
        internal IncGenerator(string incTableName, string tableField, string idField, string valueField)
        {
            this.incTableName = incTableName;
            this.tableField = tableField;
            this.idField = idField;
            this.valueField = valueField;
        }
    }

    /// <summary>
    /// for oracle
    /// only for insert
    /// </summary>
    public class SeqGenerator : Generator
    {
        private string seqName = "";

        public string SeqName
        {
            get { return seqName; }
            set { seqName = value; }
        }

        /// <summary>
        /// Stores the sequence name. In the dialects shown, GetSequenceValueSql throws
        /// NotSupportedException, so this setting goes unused with them.
        /// </summary>
        internal SeqGenerator(string seqName)
        {
            this.seqName = seqName;
        }
    }

    public class GuidGenerator : Generator
    {
        public GuidGenerator()
        { }
    }

    public class IdentityGenenator : Generator
    {
        public IdentityGenenator()
        { }
    }
}
