/*
 * Gives primitive wrappers a shared helper, convertValue, that changes a stored value into a
 * requested type using Convert.ChangeType.
 */
using System;

using com.quararex.types.collections;
using System.Timers;

using com.quararex.common.exceptions;
using com.quararex.types;
using com.quararex.common.utils;
using com.quararex.types.constants;

namespace com.quararex.types.primitives
{
    public abstract class PrimitiveBase
    {

        /// <summary>
        /// If the types differ, ChangeType attempts the conversion and throws when it is
        /// unsupported. A null value throws at GetType.
        /// </summary>
        protected T convertValue<T>(object value)
        {
            T reValue = default(T);

            if (typeof(T) == value.GetType())
                reValue = (T)Convert.ChangeType(value, value.GetType());
            else
                reValue = (T)Convert.ChangeType(value, typeof(T));

            return reValue;
        } 
    }
}
