/*
 * Keeps special value operations per property, resolving each name through the mapping so entries
 * are stored under the mapped field's own property name, lowercased.
 */
using System;
using System.Collections.Generic;
using Pelroza.Mapping;

namespace Pelroza.DBControls.SqlElements
{
    public class ValueSpecialList
    {
        /// <summary>
        /// Keys are lowercased property names, so lookups ignore case; SortedDictionary keeps
        /// entries in key order.
        /// </summary>
        SortedDictionary<string, ValueSpecial> list = new SortedDictionary<string, ValueSpecial>();
        Mapping.Mapping map;

        /// <summary>
        /// 特殊值操作列表
        /// </summary>
        internal SortedDictionary<string, ValueSpecial> List
        {
            get { return list; }
        }

        internal ValueSpecialList(Mapping.Mapping map)
        {
            this.map = map;
        }


        /// <summary>
        /// 增加一个特殊值操作
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        /// <param name="valueExpression">值表达式</param>
        public void Add(string propertyName, object valueExpression)
        {
            // Normalising through the mapped field makes different spellings of one property share
            // an entry; adding the same property again replaces the earlier operation.
            Field f = map.GetField(propertyName);
            list[f.PropertyName.ToLower()] = new ValueSpecial(f.PropertyName, valueExpression);
        }

        /// <summary>
        /// 增加一个特殊值操作
        /// </summary>
        /// <param name="valueSpecial">值操作对象</param>
        public void Add(ValueSpecial valueSpecial)
        {
            Field f = map.GetField(valueSpecial.PropertyName);
            list[f.PropertyName.ToLower()] = valueSpecial;
        }

        /// <summary>
        /// 指定属性是否已在列表中
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        public bool IsExist(string propertyName)
        {
            // Checks the lowercased name as given, without going through the mapping.
            return list.ContainsKey(propertyName.ToLower());
        }

        /// <summary>
        /// 索引 Indexer
        /// </summary>
        /// <param name="propertyName">属性名称</param>
        public ValueSpecial this[string propertyName]
        {
            // Throws KeyNotFoundException when the property has no entry, so check IsExist first.
            get{ return list[propertyName.ToLower()]; }
        }
    }
}
