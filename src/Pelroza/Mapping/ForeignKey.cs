/*
 * Data holder for a foreign key link: a type, the owning property name, the local key and the key
 * it targets, all settable after construction.
 */
using System;
using Pelroza.Mapping;
namespace Pelroza.Mapping
{
    public class ForeignKey 
    {
        /// <summary>
        /// These empty defaults are overwritten by the constructor, so null arguments leave null
        /// values.
        /// </summary>
        private string type = "";
        private string key = "";
        private string targetKey = "";
        private string propertyName = "";

        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        public string TargetKey
        {
            get
            {
                return targetKey;
            }
            set
            {
                targetKey = value;
            }
        }

        public string PropertyName
        {
            get
            {
                return propertyName;
            }
            set
            {
                propertyName = value;
            }
        }


        /// <summary>
        /// Only the same assembly can create instances; argument order is type, property name, key,
        /// target key.
        /// </summary>
        internal ForeignKey(string type, string propertyName, string key, string targetKey)
        {
            this.type = type;
            this.propertyName = propertyName;
            this.key = key;
            this.targetKey = targetKey;
        }


    }
}
