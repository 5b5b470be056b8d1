/*
 * Exception that carries only a message and adds no state of its own.
 */
using System;

namespace com.quararex.osipi
{
    public class AttributeUpdateException : Exception
    {
        public AttributeUpdateException(string message) : base(message)
        {
        }
    }
}
