/*
 * Builds and parses the IDs that stand for relation joins, shaped as
 * "fk___<many>___<oneClass>___<oneKey>", with a shorter table form that leaves out the key. The
 * parsing constructor splits on "___" and reads parts 1 to 3 by position. So
 * "fk___order___customer___id" gives many "order", one class "customer" and key "id". Any name
 * that itself contains "___", or a shorter string, shifts the parts or makes the indexing throw.
 */
using Pelroza.Mapping;
using Pelroza.Properties;
using Pelroza.Exceptions;

namespace Pelroza.Mapping
{
    internal class RelationJoinFieldID
    {
        /// <summary>
        /// 连接表前缀
        /// </summary>
        public const string relationJoinPrefix = "fk___";

        /// <summary>
        /// Many映射对象的RowID
        /// </summary>
        public string ManyObjName
        {
            get { return manyObjName; }
            set { manyObjName = value; }
        }

        /// <summary>
        /// One映射对象的BusinessClassName
        /// </summary>
        public string OneClassName
        {
            get { return oneClassName; }
            set { oneClassName = value; }
        }

        /// <summary>
        /// One映射对象的PrimaryKey
        /// </summary>
        public string OneKeyName
        {
            get { return oneKeyName; }
            set { oneKeyName = value; }
        }

        private string manyObjName = "";
        private string oneClassName = "";
        private string oneKeyName = "";

        public RelationJoinFieldID(string manyObjName, string oneClassName, string oneKeyName)
        {
            this.manyObjName = manyObjName;
            this.oneClassName = oneClassName;
            this.oneKeyName = oneKeyName;
        }

        public RelationJoinFieldID(string RowID)
        {
            string[] ids = RowID.Split(new string[] { "___" }, System.StringSplitOptions.RemoveEmptyEntries);
            this.manyObjName = ids[1];
            this.oneClassName = ids[2];
            this.oneKeyName = ids[3];
        }

        public string getRelationJoinTableId()
        {
            // The table ID is the field ID without its last part, so joins to one class through
            // one many-side object share a single table ID.
            return relationJoinPrefix + manyObjName + "___" + oneClassName;
        }

        public string getRelationJoinFieldId()
        {
            return relationJoinPrefix + manyObjName + "___" + oneClassName + "___" + oneKeyName;
        }

        /// <summary>
        /// 检查RowID是否关系连接的反射替换ID
        /// </summary>
        /// <param name="RowID">原有的RowID</param>
        /// <returns>检测结果</returns>
        public static bool IsReplationRowID(string RowID)
        {
            // True only when the prefix stands at the very start; a prefix found later in the
            // string does not count.
            if (RowID.IndexOf(relationJoinPrefix) == 0)
            {
                return true;
            }
            return false;
        }

    }


}
