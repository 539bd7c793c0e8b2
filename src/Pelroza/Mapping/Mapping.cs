/*
 * Holds the metadata for one business class and its table: the table name, the fields keyed by
 * property name and by column name, the primary keys, and the one-to-many sets and many-to-one
 * links. Load data comes from an XML file or string, which LoadFile or LoadXml parse and hand to
 * _load; _load fills all of these dictionaries in one pass. Every key is stored lower-cased, and
 * every lookup lower-cases its argument, so names match case-insensitively. Each Get method checks
 * its Is...Exist counterpart first and throws a MappingException with a resource message when the
 * name is unknown.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Pelroza.Mapping
{
    public class Mapping
    {
        private string businessNamespace = "";
        public string BusinessNamespace { get { return businessNamespace; } }
        private string businessName = "";
        public string BusinessName { get { return businessName; } set { businessName = value; } }
        private string businessAccessName = "";
        public string BusinessAccessName { get { return businessAccessName; } set { businessAccessName = value; } }
        private string tableName = "";
        /// <summary>
        /// Keyed by lower-cased property name and holds ids and ordinary properties alike;
        /// SortedDictionary fixes the iteration order that the insert and update builders follow.
        /// </summary>
        SortedDictionary<string, Field> fields = new SortedDictionary<string, Field>();
        /// <summary>
        /// Keyed by lower-cased column name and points to the same Field instances as fields.
        /// </summary>
        SortedDictionary<string, Field> fieldNameMaps = new SortedDictionary<string, Field>();
        /// <summary>
        /// Holds only the id fields, sharing their Field instances with fields and fieldNameMaps.
        /// </summary>
        SortedDictionary<string, Field> primaryKeys = new SortedDictionary<string, Field>();
        SortedDictionary<string, ForeignKey> sets = new SortedDictionary<string, ForeignKey>();
        SortedDictionary<string, ForeignKey> manyToOnes = new SortedDictionary<string, ForeignKey>();

        /// <summary>
        /// Only the names are set here; the table and the field dictionaries stay empty until
        /// LoadFile or LoadXml runs.
        /// </summary>
        internal Mapping(string businessNamespace, string businessName, string businessAccessName)
        {
            this.businessNamespace = businessNamespace;
            this.businessName = businessName;
            this.businessAccessName = businessAccessName;
        }
        public string TableName { get { return tableName; } }

        /// <summary>
        /// 所有字段列表 以PropertyName为KEY
        /// </summary>
        public SortedDictionary<string, Field> Fields { get { return fields; } }

        /// <summary>
        /// The name is lower-cased before the lookup, so GetField("UserId") finds the field stored
        /// under "userid".
        /// </summary>
        public Field GetField(string PropertyName)
        {
            if (!IsFieldExist(PropertyName))
                throw new Exceptions.MappingException(
                    String.Format(Pelroza.Properties.Resources.MappingGetFieldErrorMsg, businessName + "." + PropertyName));

            return fields[PropertyName.ToLower()];
        }

        /// <summary>
        /// 所有字段列表 以Field名称(数据库名称)为KEY
        /// </summary>
        public SortedDictionary<string, Field> FieldNameMaps { get { return fieldNameMaps; } }
        /// <summary>
        /// Looks up by database column name instead of property name, with the same lower-casing;
        /// the error message names the table and the column.
        /// </summary>
        public Field GetFieldByDBFieldName(string FieldName)
        {
            if (!IsFieldExistByFieldName(FieldName))
                throw new Exceptions.MappingException(
                    String.Format(Pelroza.Properties.Resources.MappingGetFieldByDBFieldNameErrorMsg, tableName + "." + FieldName));

            return fieldNameMaps[FieldName.ToLower()];
        }



        public SortedDictionary<string, Field> PrimaryKeys { get { return primaryKeys; } }

        /// <summary>
        /// Succeeds only for fields declared as id elements; ordinary properties throw even if they
        /// exist in Fields.
        /// </summary>
        public Field GetPrimaryKey(string propertyName)
        {
            if (!IsPrimaryKeyExist(propertyName))
                throw new Exceptions.MappingException(
                    String.Format(Pelroza.Properties.Resources.MappingGetPKErrorMsg, businessName + "(" + propertyName + ")"));

            return primaryKeys[propertyName.ToLower()];
        }
        /// <summary>
        /// 所有子类列表 ， 即所有一对多关系的集合
        /// </summary>
        public SortedDictionary<string, ForeignKey> Sets
        {
            get
            {
                return sets;
            }
        }

        /// <summary>
        /// Returns the one-to-many link declared by a set element under this property name.
        /// </summary>
        public ForeignKey GetSet(string propertyName)
        {
            if (!IsSetExist(propertyName))
                throw new Exceptions.MappingException(
                    String.Format(Pelroza.Properties.Resources.MappingGetSetErrorMsg, businessName + "." + propertyName));

            return sets[propertyName.ToLower()];
        }

        /// <summary>
        /// 所有父类列表 主要是一对多关系
        /// </summary>
        internal SortedDictionary<string, ForeignKey> ManyToOnes
        {
            get
            {
                return manyToOnes;
            }
        }

        /// <summary>
        /// Returns the parent link declared by a many-to-one element.
        /// </summary>
        public ForeignKey GetManyToOne(string propertyName)
        {
            if (!IsManyToOneExist(propertyName))
                throw new Exceptions.MappingException(
                    String.Format(Pelroza.Properties.Resources.MappingGetManyToOneErrorMsg,businessName + "." + propertyName));

            return manyToOnes[propertyName.ToLower()];
        }

        public bool IsFieldExist(string PropertyName)
        {
            return fields.ContainsKey(PropertyName.ToLower());
        }

        public bool IsFieldExistByFieldName(string FieldName)
        {
            return fieldNameMaps.ContainsKey(FieldName.ToLower());
        }

        public bool IsPrimaryKeyExist(string PropertyName)
        {
            return primaryKeys.ContainsKey(PropertyName.ToLower());
        }

        public bool IsSetExist(string PropertyName)
        {
            return sets.ContainsKey(PropertyName.ToLower());
        }

        public bool IsManyToOneExist(string PropertyName)
        {
            return manyToOnes.ContainsKey(PropertyName.ToLower());
        }

        string lastError = "";
        public string LastError
        {
            get
            {
                return lastError;
            }
        }

        /// <summary>
        /// Reads the table name, the ids with their generators, the properties, the sets and the
        /// many-to-ones, in that order. A missing required attribute makes the Value access throw,
        /// and that error is rethrown as a MappingException with the file path appended. Calling it
        /// twice on the same instance merges into the existing dictionaries.
        /// </summary>
        private bool _load(string filePath,XmlDocument doc)
        {
            try
            {
                // Only the first class element is read; an empty table attribute is rejected at
                // once.
                tableName = doc.GetElementsByTagName("class")[0].Attributes["table"].Value;
                if (tableName == "")
                    throw new Exceptions.MappingException(
                        String.Format(Pelroza.Properties.Resources.MappingLoadNoneTableName, filePath));


                // Every id element becomes a field and a primary key, so a class can have a
                // composite key.
                XmlNodeList nodeids = doc.GetElementsByTagName("id");

                foreach (XmlNode node in nodeids)
                {
                    string name = node.Attributes["name"].Value;
                    string column = node.Attributes["column"].Value;
                    Field field = new Field(name, column);
                    field.Type = node.Attributes["type"].Value;
                    field.Length = node.Attributes["length"].Value;

                    XmlElement generatorsnode = (XmlElement)node;

                    // At most one generator element may sit under an id, and an id without one
                    // gets no IdGenerator.
                    XmlNodeList generators = generatorsnode.GetElementsByTagName("genernator");
                    if (generators.Count > 1)
                        throw new Exception("more than one id genernator!");
                    if (generators.Count > 0)
                    {
                        XmlElement generatornode = (XmlElement)generators[0];
                        string gclass = generatornode.Attributes["class"].Value;

                        // The class attribute picks the generator. "increment" needs exactly one
                        // inc child with its four table attributes, "seq" needs exactly one seq
                        // child with a name, and any other unknown value fails the load.
                        switch (gclass)
                        {
                            case "guid":
                                field.IdGenerator = new GuidGenerator();
                                break;
                            case "increment":
                                XmlNodeList incs = generatornode.GetElementsByTagName("inc");
                                if (incs.Count == 0)
                                    throw new Exception("no inc tables");
                                if (incs.Count > 1)
                                    throw new Exception("more than one inc tables");
                                string incName = incs[0].Attributes["table-name"].Value;
                                string incTableField = incs[0].Attributes["table-field"].Value;
                                string incIdField = incs[0].Attributes["id-field"].Value;
                                string incValueField = incs[0].Attributes["value-field"].Value;
                                field.IdGenerator = new IncGenerator(incName, incTableField, incIdField, incValueField);
                                break;
                            case "seq":
                                XmlNodeList seqs = generatornode.GetElementsByTagName("seq");
                                if (seqs.Count == 0)
                                    throw new Exception("no seq!");
                                if (seqs.Count > 1)
                                    throw new Exception("more than one seq!");

                                field.IdGenerator = new SeqGenerator(seqs[0].Attributes["name"].Value);

                                break;
                            case "identity":
                                field.IdGenerator = new IdentityGenenator();
                                break;
                            default:
                                throw new Exception("unknow genernator " + gclass);
                        }
                    }



                    // Assigning through the indexer means a later id or property with the same
                    // lower-cased name or column silently replaces the earlier entry.
                    fields[name.ToLower()] = field;
                    fieldNameMaps[column.ToLower()] = field;
                    primaryKeys[name.ToLower()] = field;
                }

                // Ordinary properties go into fields and fieldNameMaps only, never into
                // primaryKeys.
                XmlNodeList nodeps = doc.GetElementsByTagName("property");

                foreach (XmlNode node in nodeps)
                {
                    string name = node.Attributes["name"].Value;
                    string column = node.Attributes["column"].Value;
                    Field field = new Field(name, column);
                    field.Type = node.Attributes["type"].Value;
                    field.Length = node.Attributes["length"].Value;
                    // A property whose name matches an id replaces the id's entry here, while
                    // primaryKeys still holds the id's Field.
                    fields[name.ToLower()] = field;
                    fieldNameMaps[column.ToLower()] = field;
                }




                /////load sets
                XmlNodeList nodesets = doc.GetElementsByTagName("set");
                foreach (XmlNode node in nodesets)
                {
                    string name = node.Attributes["name"].Value;
                    string type = node.Attributes["type"].Value;
                    string key = node.Attributes["key"].Value;
                    string targetKey = node.Attributes["targetKey"].Value;

                    // Add throws on a duplicate lower-cased name, so two sets with the same name
                    // fail the load; fields instead overwrite.
                    sets.Add(name.ToLower(), new ForeignKey(type, name, key, targetKey));
                }

                ////load ManyToOnes
                XmlNodeList manyNodes = doc.GetElementsByTagName("many-to-one");
                foreach (XmlNode node in manyNodes)
                {
                    string name = node.Attributes["name"].Value;
                    string type = node.Attributes["type"].Value;
                    string key = node.Attributes["key"].Value;
                    string targetKey = node.Attributes["targetKey"].Value;

                    // Duplicate many-to-one names fail in the same way.
                    manyToOnes.Add(name.ToLower(), new ForeignKey(type, name, key, targetKey));
                }



                return true;
            }
            catch (Exception ex)
            {
                // MappingExceptions already carry their own message and pass through unchanged;
                // every other error is wrapped, and its message gains the file path.
                if (ex.GetType() == typeof(Exceptions.MappingException))
                    throw ex;
                throw new Exceptions.MappingException(ex.Message + "\r\nfile path:" + filePath);
            }

        }

        public bool LoadFile(string filePath)
        {


            // A missing file fails with a MappingException before any parsing takes place.
            if (!System.IO.File.Exists(filePath))
                throw new Exceptions.MappingException(
                    String.Format(Pelroza.Properties.Resources.MappingFilePathInvalid, filePath));

            XmlDocument doc = new XmlDocument();
            // With no resolver, the document does not fetch external DTDs or entities while
            // loading.
            doc.XmlResolver = null;

            doc.Load(filePath);

            return _load(filePath, doc);
        }

        public bool LoadXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.LoadXml(xml);

            // An in-memory document has no path, so a wrapped error message ends with an empty
            // file path.
            return _load("", doc);
        }

        /// <summary>
        /// For example, namespace "A.B" with name "User" gives "A.B.User", while an empty namespace
        /// gives just "User".
        /// </summary>
        public string GetBusinessClassFullName() { return (businessNamespace == "" ? "" : businessNamespace + ".") + businessName; }

        /// <summary>
        /// Returns the key whose lower-cased property name sorts first, not the first id in the
        /// XML, and returns null when no id was declared.
        /// </summary>
        public Field GetFirstPrimaryKey()
        {
            foreach (KeyValuePair<string, Field> pair in primaryKeys)
                return pair.Value;
            return null;
        }
    }
}
