using System;
using System.Text;

namespace com.quararex.communications.common
{
    /// <summary>
    /// Builds a one-line description such as "Name [a: 1, b: 2]". Fields are separated by ", "
    /// after the first one, and the closing bracket is added only by ToString.
    /// </summary>
    public class ObjectToString
    {
        /*
         * Variables
         */

        // The buffer
        private StringBuilder _buf;

        // Flag to see if first field added
        private bool first = true;

        public ObjectToString() : this("")
        {
        }

        public ObjectToString(String className)
        {
            if (className != null && className.Length > 0)
            {
                _buf = new StringBuilder(className).Append(" [");
            }
            else
            {
                // With no class name the text starts with the space, e.g. " [a: 1]".
                _buf = new StringBuilder().Append(" [");
            }
            first = true;
        }

        /// <summary>
        /// Passing null throws NullReferenceException here, because GetType is called before any
        /// check.
        /// </summary>
        public ObjectToString(Object obj) : this(obj.GetType().Name)
        {
        }

        /*
         * Public Methods
         */

        /// <summary>
        /// This method appends a field to the object description with the specified value.
        /// </summary>
        /// <param name="label">The label of the result</param>
        /// <param name="value">The value of the result.</param>
        public ObjectToString append(String label, bool value)
        {
            this.label(label).Append(value);
            return this;
        }

        /// <summary>
        /// This method appends a field to the object description with the specified value.
        /// </summary>
        /// <param name="label">The label of the result</param>
        /// <param name="value">The value of the result.</param>
        public ObjectToString append(String label, char value)
        {
            this.label(label).Append(value);
            return this;
        }

        /// <summary>
        /// This method appends a field to the object description with the specified value.
        /// </summary>
        /// <param name="label">The label of the result</param>
        /// <param name="value">The value of the result.</param>
        public ObjectToString append(String label, double value)
        {
            // StringBuilder formats double and float with the current culture, so the decimal
            // separator can differ between machines.
            this.label(label).Append(value);
            return this;
        }

        /// <summary>
        /// This method appends a field to the object description with the specified value.
        /// </summary>
        /// <param name="label">The label of the result</param>
        /// <param name="value">The value of the result.</param>
        public ObjectToString append(String label, float value)
        {
            this.label(label).Append(value);
            return this;
        }

        /// <summary>
        /// This method appends a field to the object description with the specified value.
        /// </summary>
        /// <param name="label">The label of the result</param>
        /// <param name="value">The value of the result.</param>
        public ObjectToString append(String label, int value)
        {
            this.label(label).Append(value);
            return this;
        }

        /// <summary>
        /// This method appends a field to the object description with the specified value.
        /// </summary>
        /// <param name="label">The label of the result</param>
        /// <param name="value">The value of the result.</param>
        public ObjectToString append(String label, long value)
        {
            this.label(label).Append(value);
            return this;
        }


        /// <summary>
        /// This method appends a field to the object description with the specified value.
        /// </summary>
        /// <param name="label">The label of the result</param>
        /// <param name="value">The value of the result.</param>
        public ObjectToString append(String label, Object value)
        {
            // A null value appends nothing, so the label is left with an empty value, e.g. "x: ".
            this.label(label).Append(value);
            return this;
        }

        /// <summary>
        /// This method appends a field to the object description with the specified value.
        /// </summary>
        /// <param name="label">The label of the result</param>
        /// <param name="value">The value of the result.</param>
        public ObjectToString append(String label, String value)
        {
            this.label(label).Append(value);
            return this;
        }

        /// <summary>
        /// This method appends an anonymous value field to the object description witht the specified value.
        /// </summary>
        /// <param name="value">The value of the result.</param>
        public ObjectToString append(Object value)
        {
            label("").Append(value);
            return this;
        }

        /*
         * Private Methods
         */

        /// <summary>
        /// This method adds the label and seperator to the string builder.
        /// </summary>
        /// <param name="label">The label of the result</param>
        private StringBuilder label(String label)
        {
            // A non-empty label writes "label: ". A null or empty label writes only the separator.
            // In both cases the first field gets no leading ", ", and every later field does.
            if (label != null && label.Length > 0)
            {
                if (first)
                {
                    _buf.Append(label).Append(": ");
                    first = false;
                }
                else
                {
                    _buf.Append(", ").Append(label).Append(": ");
                }
            }
            else
            {
                // Anonymous values still clear the first flag, so append(1).append("a", 2) gives
                // "[1, a: 2]" after the prefix.
                _buf.Append(first ? "" : ", ");
                first = false;
            }
            return _buf;
        }

        /// <summary>
        /// This method returns the string representation of the result. 
        /// </summary>
        public override String ToString()
        {
            // The bracket is appended to a copy and not stored in the buffer. This lets ToString
            // be called repeatedly and more fields be appended afterwards.
            return _buf.ToString() + "]";
        }
    }
} // end-of-namespace

// end-of-file
