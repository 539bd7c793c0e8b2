/*
 * Dictionary whose Add overwrites an existing key rather than throwing, and returns itself for
 * chaining: Add("A",1).Add("A",2) leaves A as 2.
 */
using System.Collections.Generic;

namespace Pelroza.DataStruct
{
    public class KeyPairs : Dictionary<string, object>
    {
        public new KeyPairs Add(string PropertyName,object Value)
        {
            if (!ContainsKey(PropertyName))
            {
                base.Add(PropertyName, Value);
            }
            else
            {
                base[PropertyName] = Value;
            }

            return this;
        }
    }
}
