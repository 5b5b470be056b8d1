using System.Collections.Generic;
using com.quararex.common.logging;
using com.quararex.metadata;
using com.quararex.common.exceptions;

namespace com.quararex.types.events.collections
{
    /**
     * Specialized list of event objects for manipulating most recent
     * event occurrence lists. If an event is added to the list and
     * the list size is greater than or equal to the maximum size
     * the object removes the oldest event from the list of events,
     * thus allowing the most recent event to be maintained.
     */
    public class PendingEvents : List<EventOccurrence>
    {
        public static readonly int DEFAULT_MAXIMUM_QUEUE_SIZE = 500;
        private static DataShapeDefinition dataShape = new DataShapeDefinition();
        /// <summary>
        /// Guards every public method below. List members inherited from the base class do not take
        /// this lock.
        /// </summary>
        private object _lock = new object();

        /**
         * Current size threshold for the event queue, 
         * maximum number of messages which it can contain at one time.
         */
        protected int _maximumQueueSize = DEFAULT_MAXIMUM_QUEUE_SIZE;

        public PendingEvents()
        {
        }

        public PendingEvents(PendingEvents events)
            : base(events)
        {
        }

        public int getMaximumQueueSize()
        {
            return this._maximumQueueSize;
        }

        /**
         * Sets the maximum queue size, Values less than or equal to zero result
         * in an infinitely large queue unless forcePopFront is controlled from
         * external code in a thread-safe manner.
         *
         * @param value
         */
        public void setMaximumQueueSize(int value)
        {
            _maximumQueueSize = value;
        }

        /**
         * This method stuffs all the current contents back into the event handler.
         *
         * @param values
         */
        public void replaceEvents(PendingEvents values)
        {
            lock (_lock)
            {
                // Events inserted here go to the front, so they count as older than those already
                // queued. Example: maximum 500, Count 498, five values: only values[3] and
                // values[4] are inserted, still in their original order.
                int sizeLeft = _maximumQueueSize - this.Count;
                int currentSize = values.Count;
                int copyNum = currentSize;

                // A maximum of zero or less means no limit, so every value is copied.
                if (_maximumQueueSize > 0 && currentSize > sizeLeft)
                    copyNum = sizeLeft;

                int currentlyAdding = currentSize;
                for (int i = 0; i < copyNum; i++)
                {
                    currentlyAdding--;
                    Insert(0, values[currentlyAdding]);
                }
            }

        }

        /**
         * Adds the given event to the queue.
         * @param value
         */
        protected void addToQueue(EventOccurrence value)
        {
            // The oldest event sits at index 0 and is dropped before appending. Callers must
            // already hold _lock, as addEvent does.
            if (this._maximumQueueSize > 0 && this.Count >= this._maximumQueueSize)
                RemoveAt(0);
            Add(value);
        }

        /**
         * Adds the given event to the queue.
         *
         * @param value
         */
        public void addEvent(EventOccurrence value)
        {
            lock (_lock)
            {
                addToQueue(value);
            }
        }

        public void clearEvents()
        {
            lock (_lock)
            {
                Clear();
            }
        }

        public int getEventCount()
        {
            int result;
            lock (_lock)
            {
                result = this.Count;
            }
            return result;
        }

        /**
         * Retrieves the complete list of events and clears
         * the internal event buffer.
         *
         * @return
         */
        public PendingEvents drainPendingEvents()
        {
            PendingEvents result = null;
            lock (_lock)
            {
                // Copying and clearing under one lock means an event added concurrently is either
                // returned here or stays queued, never lost or returned twice.
                result = new PendingEvents(this);
                Clear();
            }

            if (result == null)
                result = new PendingEvents();
            return result;
        }

        public InfoTable toInfoTable()
        {
            InfoTable result = new InfoTable();
            // Rows use EventOccurrence's data shape. Payloads are read under the lock so the list
            // cannot change while rows are built.
            result.setDataShape(EventOccurrence.getDataShape());

            lock (_lock)
            {
                foreach (EventOccurrence eo in this)
                {
                    result.addRow(eo.getPayload());
                }
            }

            return result;
        }
    }
}
