using System;
using System.Text;
using com.quararex.common.utils;

namespace com.quararex.types.events
{
    /// <summary>
    /// Names an event by optional source, optional source property and event name. Both combined
    /// strings are cached, and each setter resets the caches it affects.
    /// </summary>
    public class EventDescriptor
    {
        protected string _eventName = "";
        protected string _source = "";
        protected string _sourceProperty = "";
        protected string _eventDescriptor;
        protected string _localEventDescriptor;

        public EventDescriptor() { }
        
        /**
         * Get the name of the source thing (if any)
         *
         * @return Source name
         */
        public string getSource()
        {
            return _source;
        }

        /**
         * Get the event name
         *
         * @return Event name
         */
        public string getEventName()
        {
            return _eventName;
        }


        /**
         * Get the source property if set
         *
         * @return Source property name
         */
        public string getSourceProperty()
        {
            return _sourceProperty;
        }


        /**
         * Set the source thing name.
         *
         * @param value
         */
        public void setSource(string value)
        {
            this._source = value;
            // The source appears only in the full descriptor, so the cached local descriptor stays
            // valid.
            this._eventDescriptor = null;
        }


        /**
         * Set the event name.
         *
         * @param value
         */
        public void setEventName(string value)
        {
            this._eventName = value;
            this._eventDescriptor = null;
            this._localEventDescriptor = null;
        }

        /**
         * Test if event is a property change event
         *
         * @return True if this is a property change event
         */
        public bool isPropertyEvent()
        {
            return StringUtilities.isNonEmpty(_sourceProperty);
        }

        /**
         * Set the source property name (if a data change event)
         *
         * @param value
         */
        public void setSourceProperty(string value)
        {
            this._sourceProperty = value;
            this._eventDescriptor = null;
            this._localEventDescriptor = null;
        }


        /**
         * Get a unique event descriptor, including all applicable data.
         *
         * @return Combine event descriptor
         */
        public string getEventDescriptor()
        {
            // Example: source "Pump1", property "Temp" and name "Changed" give
            // "Pump1:Temp.Changed". With an empty source and property the result is just
            // "Changed".
            if (this._eventDescriptor == null)
            {
                StringBuilder result = new StringBuilder();
                if (StringUtilities.isNonEmpty(_source))
                {
                    result.Append(_source);
                    result.Append(':');
                }
                if (StringUtilities.isNonEmpty(_sourceProperty))
                {
                    result.Append(_sourceProperty);
                    result.Append('.');
                }
                result.Append(_eventName);
                this._eventDescriptor = result.ToString();
            }

            return _eventDescriptor;
        }


        /**
         * Get a unique event descriptor for local processing, optimized
         * by leaving off source.
         *
         * @return Local combined event descriptor (w/o source id)
         */
        public string getLocalEventDescriptor()
        {
            // Same as the full descriptor without the source. Example: "Temp.Changed".
            if (this._localEventDescriptor == null)
            {
                StringBuilder result = new StringBuilder();
                if (StringUtilities.isNonEmpty(_sourceProperty))
                {
                    result.Append(_sourceProperty);
                    result.Append('.');
                }
                result.Append(_eventName);
                this._localEventDescriptor = result.ToString();
            }

            return _localEventDescriptor;
        }

        /**
         * Get an event descriptor with the specific format, [source.][property.]name.
         *
         * @param descriptor Unparsed local event descriptor
         * @return A new event descriptor containing the elements of the parsed string.
         */
        public static EventDescriptor fromLocalDescriptor(string descriptor)
        {
            EventDescriptor result = new EventDescriptor();
            // A null or empty descriptor gives a descriptor whose fields are all empty strings.
            if (StringUtilities.isNonEmpty(descriptor))
            {
                // "\\." holds a backslash and a dot, so either character splits the text.
                string[] elements = descriptor.Split("\\.".ToCharArray());
                // Only the first two elements are used. Example: "a.b.c" gives property "a" and
                // name "b".
                if (elements.Length == 1)
                    result.setEventName(elements[0]);
                else
                {
                    result.setSourceProperty(elements[0]);
                    result.setEventName(elements[1]);
                }
            }
            return result;
        }

        /**
         * Get an event descriptor with the specific format, source:[property.]name.
         *
         * @param desciptor Text of something event
         * @return A new event descriptor containing the elements of the parsed string.
         */
        public static EventDescriptor fromExternalDescriptor(string descriptor)
        {
            EventDescriptor result = new EventDescriptor();
            if (StringUtilities.isNonEmpty(descriptor))
            {
                // Text without a colon is parsed as a local descriptor. Anything after a second
                // colon is ignored.
                string[] elements = descriptor.Split(":".ToCharArray());
                if (elements.Length == 1)
                    return fromLocalDescriptor(descriptor);
                result.setSource(elements[0]);
                string[] subElements = elements[1].Split("\\.".ToCharArray());
                // With no separator after the colon, the whole remainder becomes the event name.
                if (subElements.Length == 1)
                    result.setEventName(elements[1]);
                else
                {
                    result.setSourceProperty(subElements[0]);
                    result.setEventName(subElements[1]);
                }
            }
            return result;
        }
    }
}
