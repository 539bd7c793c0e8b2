/*
 * Keeps a list of objects that refuses an item whose ToString() text matches an item already
 * present. HasAdded starts true and becomes true again whenever an item is actually added; it can
 * be set back to false only through its setter. ExistsCompare wraps the new item in the predicate
 * that List.Exists runs over the current items.
 */
using System;
using System.Collections.Generic;

namespace Pelroza.DataStruct
{
    /// <summary>
    /// unique list
    /// </summary>
    internal class UniqueList : List<object>
    {
        private bool hasAdded = true;

        public bool HasAdded
        {
            get { return hasAdded; }
            set { hasAdded = value; }
        }

        /// <summary>
        /// The new keyword hides List.Add, so the duplicate check runs only when the call is made
        /// through a UniqueList reference.
        /// </summary>
        public new void Add(object item)
        {
            if (!Exists(new ExistsCompare(item).ExistsHandle))
            {
                base.Add(item);
                hasAdded = true;
            }
        }
    }

    internal class ExistsCompare
    {
        private object objToCompare;
        private Predicate<object> existsHandle;

        public Predicate<object> ExistsHandle
        {
            get { return existsHandle; }
        }

        internal ExistsCompare(object newItem)
        {
            this.objToCompare = newItem;
            this.existsHandle = new Predicate<object>(CompareProcess);
        }

        private bool CompareProcess(object item)
        {
            // Items are equal when their ToString() texts match, so the number 1 and the string
            // "1" count as duplicates.
            return item.ToString() == objToCompare.ToString();
        }
    }
}
