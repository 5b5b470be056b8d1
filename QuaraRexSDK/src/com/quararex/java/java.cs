using System;

namespace com.quararex.java {
    /// <summary>
    /// This is an implementation of the AtomicInteger class used to lock prior to execution of a Synchronous
    /// Request.
    /// </summary>
    public class AtomicInteger {
        /// <summary>
        /// Atomicity comes from the Interlocked calls. The lock only serializes compareAndSet
        /// callers with each other.
        /// </summary>
        int _value;
        private Object _lockObject = new Object();
        /// <summary>
        /// Default Constructor
        /// </summary>
        public AtomicInteger() {
            _value = 0;
        }
        /// <summary>
        /// Constructor with Initial value
        /// </summary>
        public AtomicInteger(int value) {
            _value = value;
        }

        /// <summary>
        /// Implements the compareAndSet method of AtomicInteger
        /// Sets to the given Update Value if the current value == expected value.
        /// </summary>
        public bool compareAndSet(int expect, int update) {
            bool retVal = false;
            lock (_lockObject) {
                // CompareExchange returns the original value. If that value equals expect, the
                // swap took place.
                retVal = System.Threading.Interlocked.CompareExchange(ref this._value, update, expect) == expect;
            }
            return retVal;
        }
        /// <summary>
        /// Atomically incremenets the current value.
        /// </summary>
        /// <returns>the updated value.</returns>
        public int incrementAndGet(){
            // Interlocked.Increment wraps from int.MaxValue to int.MinValue without throwing.
            return System.Threading.Interlocked.Increment(ref this._value);
        }
    }
    /// <summary>
    /// Simple class to extend TimeUnit enum to Duration Methods.
    /// </summary>
    public static class TimeUnitExtensions  {
        /// <summary>
        /// This multiplies the count by the ticks per unit, e.g. Duration(3, SECONDS) gives 3 ×
        /// 10,000,000 ticks, which is three seconds. Microseconds and nanoseconds throw. Any other
        /// unlisted unit leaves ticks at zero and yields TimeSpan.Zero.
        /// </summary>
        public static TimeSpan Duration(long duration, TimeUnit timeUnit) {
            long ticks = 0;
            switch (timeUnit) {
                case TimeUnit.DAYS:
                    ticks = TimeSpan.TicksPerDay;
                    break;
                case TimeUnit.HOURS:
                    ticks = TimeSpan.TicksPerHour;
                    break;
                case TimeUnit.MICROSECONDS:
                    throw new NotImplementedException();
                case TimeUnit.MILLISECONDS:
                    ticks = TimeSpan.TicksPerMillisecond;
                    break;
                case TimeUnit.MINUTES:
                    ticks = TimeSpan.TicksPerMinute;
                    break;
                case TimeUnit.NANOSECONDS:
                    throw new NotImplementedException();
                case TimeUnit.SECONDS:
                    ticks = TimeSpan.TicksPerSecond;
                    break;
                default:
                    break;
            }
            return new TimeSpan(duration * ticks);
        }
    }
}
