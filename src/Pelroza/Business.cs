using System;
using System.Collections.Generic;

namespace Pelroza
{
    /// <summary>
    /// business 
    /// </summary>
    public abstract class Business
    {
        /// <summary>
        /// all property value in this business
        /// </summary>
        internal Dictionary<string, object> DataFieldValues
        {
            get { return this.dataFieldValues; }
        }

        /// <summary>
        /// store all property values
        /// </summary>
        private Dictionary<string, object> dataFieldValues = new Dictionary<string, object>();

        /// <summary>
        /// Get property value with database field name
        /// </summary>
        /// <param name="DBFiledName">field name in database</param>
        /// <returns></returns>
        public object this[string DBFiledName]
        {
            get
            {
                if (dataFieldValues == null)
                {
                    return null;
                }
                else
                {
                    return dataFieldValues[DBFiledName.ToLower()];
                }
            }
        }
    }
}
