/*
 * A string-keyed dictionary of objects with two lookups: a plain one that throws on a missing key,
 * and one returning a fallback.
 */
using System;
using System.Collections.Generic;

namespace com.quararex.common
{
    public class NamedValueCollection : Dictionary<String, Object>
    {
        public Object getValue(String name)
        {
            return this[name];
        }

        public Object getValueWithDefault(String name, Object defaultValue)
        {
            Object obj;
            // A key that is present but maps to null also yields defaultValue.
            if (!this.TryGetValue(name, out obj) || obj == null) return defaultValue;
            return obj;
        }
    }
}
