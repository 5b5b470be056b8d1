/*
 * Buffers property values in a capped queue, oldest first, and every method except the count
 * getter takes the same private lock. New values are appended, and once the cap is reached the
 * oldest value is evicted from the front. replaceInQueue puts earlier values back at the front,
 * but only into free space. setPropertyValue keeps just the newest value. The two export methods
 * copy rows into an InfoTable, and one of them also empties the buffer.
 */
using System;
using System.Collections.Generic;
using com.quararex.types.primitives.structs;

namespace com.quararex.types.properties.collections
{
    public class PropertyValueList : List<PropertyValue>
    {
        protected readonly int _maximumQueueSize;
        private Object _lock = new Object();

        private PropertyValueList() { }

        public PropertyValueList(uint maxItemsCount)
        {
            // Convert.ToInt32 throws OverflowException for values above Int32.MaxValue.
            _maximumQueueSize = Convert.ToInt32(maxItemsCount);
        }

        /// <summary>
        /// Callers hold the lock. When the queue is full, only the front item is dropped: cap 3
        /// with [a, b, c] plus d gives [b, c, d]. With a cap of 0 the queue still keeps one value,
        /// because the removal runs only once the list is non-empty.
        /// </summary>
        protected void addToQueue(PropertyValue value)
        {
            if (Count >= _maximumQueueSize)
            {
                if (Count > 0)
                {
                    RemoveAt(0);
                }
            }
            Add(value);
        }

        /// <summary>
        /// Fills only the free slots, taking the last entries of values and putting them at the
        /// front in their original order. Example: cap 5, queue [x, y, z], values [a, b, c, d].
        /// That leaves 2 free slots, so d is inserted and then c, giving [c, d, x, y, z]; a and b
        /// are dropped.
        /// </summary>
        public void replaceInQueue(PropertyValueList values)
        {
            lock (_lock)
            {
                int available = _maximumQueueSize - Count;
                if (available < 0)
                {
                    available = 0;
                }
                int valuesSize = values.Count;
                int top = valuesSize;
                if (valuesSize > available)
                {
                    top = available;
                }
                int index = valuesSize;
                for (int i = 0; i < top; i++)
                {
                    index--;
                    Insert(0, values[index]);
                }
            }
        }

        public void queuePropertyValue(PropertyValue value)
        {
            lock (_lock)
            {
                addToQueue(value);
            }
        }

        /// <summary>
        /// An empty list always accepts the value. Otherwise the list is cleared and refilled only
        /// if the new time is strictly later than the time of the front item; an equal or earlier
        /// time is ignored.
        /// </summary>
        public void setPropertyValue(PropertyValue value)
        {
            lock(_lock)
            {
                if (Count > 0)
                {
                    PropertyValue currValue = this[0];
                    if (currValue.getVTQ().getTime() < value.getVTQ().getTime())
                    {
                        Clear();
                        addToQueue(value);
                    }
                }
                else
                {
                    addToQueue(value);
                }
            }
        }

        public void clearPropertyValues()
        {
            lock (_lock)
            {
                Clear();
            }
        }

        /// <summary>
        /// Reads Count without taking the lock.
        /// </summary>
        public int getPropertyValueCount()
        {
            return Count;
        }

        /// <summary>
        /// The copy and the clear happen under one lock, so a value queued by another thread can't
        /// arrive between them and be cleared without being copied.
        /// </summary>
        public void toInfoTableWithEmpty(InfoTable it)
        {
            lock (_lock)
            {
                foreach (PropertyValue v in this)
                {
                    it.addRow(v.toValueCollection());
                }
                Clear();
            }
        }

        /// <summary>
        /// Copies the rows but leaves the buffer as it is.
        /// </summary>
        public void toInfoTable(InfoTable it)
        {
            lock (_lock)
            {
                foreach (PropertyValue v in this)
                {
                    it.addRow(v.toValueCollection());
                }
            }
        }
    }
}
