using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using System.Resources;


namespace com.quararex.types.primitives.structs
{
	/// <summary>
	/// Timespan is a time in the past or future. The start time may be specified as
	/// null to indicate an arbitrary time in the past. Similarly, the end time may be
	/// specified as null to indicate an arbitrary time in the future.
	/// 
    /// <pre><code>
    /// //Example use of the Properties structure for searching:
    /// Timespan time = new Timespan();
    /// time.setStart(new DateTime(2014, 4, 12)); //April 12, 2014
    /// time.setEnd(DateTime.Now);
    /// 
    /// Dictionary&lt;String, Object&gt; ts = new Dictionary&lt;String, Object&gt;();
    /// ts.Add("timestamp",time);
    /// </code></pre>
	/// </summary>
	public class Timespan
	{
		public static readonly String START = "start";
		public static readonly String END = "end";
		public static readonly String PERIOD = "period";
		/// <summary>
		/// The period is kept as an opaque string. Nothing in this class parses it.
		/// </summary>
		public static readonly String DEFAULT_PERIOD = "00:00:00:00:01:00";

		protected Nullable<DateTime> _start = null;
		protected Nullable<DateTime> _end = null;
		protected String _period = DEFAULT_PERIOD;
		

		/// <summary>
		///  Constructs an unbounded instance with the default period
		/// </summary>
		public Timespan()
		{
		}

		/// <summary>
		///  Constructs an instance representing a specified interval
		/// </summary>
		/// <param name="start"> start of interval </param>
		/// <param name="end"> end of interval </param>
		/// <param name="period"> period of readings in this timespan </param>
		public Timespan(DateTime start, DateTime end, String period)
		{
			// Start does not have to precede end. An inverted span contains no instant, because no
			// time is both >= start and <= end.
			this._start = start;
			this._end = end;
			this._period = period;
		}

		/// <summary>
		///  Get the start of this timespan </summary>
		///  <returns> start time as a Nullable<DateTime> </returns>
		public Nullable<DateTime> getStart()
		{
			return _start;
		}

		/// <summary>
		///  Set the start of this timespan </summary>
		///  <param name="value"> value the start time as a Nullable<DateTime> </param>
		public void setStart(DateTime value)
		{
			// The parameter is a non-nullable DateTime, so a bound cannot be made open again
			// through this setter.
			_start = value;
		}

		/// <summary>
		///  Get the end of this timespan </summary>
		///  <returns> end time as a Nullable<DateTime> </returns>
		public Nullable<DateTime> getEnd()
		{
			return _end;
		}

		/// <summary>
		///  Set the end of this timespan </summary>
		///  <param name="value"> value the end time as a Nullable<DateTime> </param>
		public void setEnd(DateTime value)
		{
			_end = value;
		}

		/// <summary>
		/// Get the period of this timespan
		/// </summary>
		/// <returns> the period </returns>
		public String getPeriod()
		{
			return this._period;
		}

		/// <summary>
		/// Set the period of this timespan
		/// </summary>
		/// <param name="value"> periodic value as string </param>
		public void setPeriod(String value)
		{
			this._period = value;
		}

		/// <summary>
		/// Returns the start time </summary>
		///  <returns> start time or null </returns>
		public Nullable<DateTime> getEffectiveStart()
		{
            return getStart();
		}

		/// <summary>
		/// Returns the end time </summary>
		///  <returns> end time or null </returns>
		public Nullable<DateTime> getEffectiveEnd()
		{
            return getEnd();
		}

        /// <summary>
        /// Returns the start time or null if time is null </summary>
        ///  <returns> the start time as milliseconds since UNIX epoch </returns>
        public Nullable<long> getEffectiveStartTimeWithNull()
        {
            Nullable<DateTime> time = getStart();
            // Returns null instead of a sentinel, so callers can tell an open bound from a real
            // time.
            return (time != null) ? DateUtilities.ToJavaTime(getStart().Value) : null;
        }

        /// <summary>
        /// Returns the end time or null if time is null </summary>
        ///  <returns> the end time as milliseconds since UNIX epoch </returns>
        public Nullable<long> getEffectiveEndTimeWithNull()
        {
            Nullable<DateTime> time = getEnd();
            return (time != null) ? DateUtilities.ToJavaTime(getEnd().Value) : null;
        }

        /// <summary>
        /// Returns the start time or MIN_VALUE if null </summary>
        ///  <returns> the start time as milliseconds since UNIX epoch </returns>
        public long getEffectiveStartTime()
        {
            Nullable<DateTime> time = getStart();
            // With long.MinValue as the sentinel, an open start sits below every real instant, so
            // containsInstant accepts anything before end.
            return (time != null) ? DateUtilities.ToJavaTime(getStart().Value) : long.MinValue;
        }

        /// <summary>
        /// Returns the end time or MAX_VALUE if null </summary>
        ///  <returns> the end time as milliseconds since UNIX epoch </returns>
        public long getEffectiveEndTime()
        {
            Nullable<DateTime> time = getEnd();
            // long.MaxValue plays the same role for an open end, so every real instant counts as
            // before it.
            return (time != null) ? DateUtilities.ToJavaTime(getEnd().Value) : long.MaxValue;
        }

		/// <summary>
		///  Returns true if the start/end time of the timestamp is MIN_VALUE and MAX_VALUE respectively
		/// </summary>
		/// <returns> true if start time is null and end time is null </returns>
		public bool isUnbounded()
		{
			return getStart() == null && getEnd() == null;
		}

		/// <summary>
		///  Compares this Timespan to another </summary>
		///  <returns> 0 if they're the same, -1 otherwise </returns>
		public int CompareTo(Object value)
		{
			// Any difference gives -1 whichever side is greater. The result only tells equal from
			// unequal.
			return compare(this, (Timespan)value) ;
		}

		/// <summary>
		///  Tests if the specified time is contained in this time interval
		/// </summary>
		/// <param name="time"> time to test </param>
		/// <returns> true if time is contained in this interval </returns>
        public bool containsInstant(DateTime time)
        {
            long javaTime = DateUtilities.ToJavaTime(time);
            return containsInstant(javaTime);
        }

        public bool containsInstant(long time)
        {
            // Both bounds are inclusive; !(time > end) means time <= end. With start 1000 and end
            // 2000, both 1000 and 2000 are contained and 2001 is not.
            return (time >= getEffectiveStartTime()) && !(time > getEffectiveEndTime());
        }

		/// <summary>
		///  Determine if this timespan intersects the given interval
		/// </summary>
		/// <param name="interval"> other timespan </param>
		/// <returns> true if the specified timespan intersects this </returns>
		public bool intersects(Timespan interval)
		{
            // Two closed intervals overlap exactly when one holds an endpoint of the other. All
            // four checks are needed: [0,100] against [10,20] is only caught by the second span's
            // start. Touching endpoints count, so [0,10] and [10,20] intersect.
            if (containsInstant(interval.getEffectiveStartTime()))
            {
                return true;
            }
            if (containsInstant(interval.getEffectiveEndTime()))
            {
                return true;
            }
            if (interval.containsInstant(this.getEffectiveStartTime()))
            {
                return true;
            }
            if (interval.containsInstant(this.getEffectiveEndTime()))
            {
                return true;
            }
            return false;
		}

		/// <summary>
		///  Load a timespan from a Properties instance
		/// </summary>
		/// <param name="props"> source Properties </param>
		/// <returns> new Timespan instance </returns>
		public static Timespan fromMap(Dictionary<String, Object> props)
		{
			Timespan result = new Timespan();
            // GetValueOrDefault gives null for a missing key, which fails both type tests and
            // leaves that bound open. A boxed int or string also leaves the bound open.
            Object tsStart = props.GetValueOrDefault(START);
            Object tsEnd = props.GetValueOrDefault(END);

            if (tsStart is DateTime)
            {
                result.setStart((DateTime)tsStart);
            }
            if (tsStart is long)
            {
                result.setStart(DateUtilities.ToDateTime((long)tsStart));
            }
            if (tsEnd is DateTime)
            {
                result.setEnd((DateTime)tsEnd);
            }
            if (tsEnd is long)
            {
                result.setEnd(DateUtilities.ToDateTime((long)tsEnd));
            }
			// Period is required. A missing key throws KeyNotFoundException, and a non-string
			// value throws InvalidCastException.
			result.setPeriod((String)props[PERIOD]);
			return result;
		}

        /// <summary>
        /// Loads a TimeSpan object from a json object
        /// </summary>
        /// <param name="props">property object</param>
        /// <returns>TimeSpan object</returns>
        public static Timespan fromJSON(JObject props)
        {
            Timespan result = new Timespan();
            // Json.NET reads JSON integers as long, so epoch milliseconds take the long branch.
            // Strings the parser recognises as dates arrive as DateTime. Any other token type
            // leaves the bound open.
            Object tsStart = ((JValue)props[START])?.Value;
            Object tsEnd = ((JValue)props[END])?.Value;


            if (tsStart != null)
            {
                if (tsStart is DateTime)
                {
                    result.setStart((DateTime)tsStart);
                }
                if (tsStart is long)
                {
                    result.setStart(DateUtilities.ToDateTime((long)tsStart));
                }
            }
            if (tsEnd != null)
            {
                if (tsEnd is DateTime)
                {
                    result.setEnd((DateTime)tsEnd);
                }
                if (tsEnd is long)
                {
                    result.setEnd(DateUtilities.ToDateTime((long)tsEnd));
                }
            }

            JValue jperiod = (JValue)props[PERIOD];
            String period = DEFAULT_PERIOD;
            if (jperiod != null) {
                period = jperiod.Value.ToString();
            }

            result.setPeriod(period);
            return result;
        }

		/// <summary>
		///  Save a timespan into a Properties instance
		/// </summary>
		/// <returns> Properties instance representing this timespan </returns>
		public Dictionary<String, Object> toMap()
		{
            Dictionary<String, Object> map = new Dictionary<String, Object>();
            Nullable<DateTime> startTime = getStart();
            if (startTime != null)
            {
                // Bounds are written as epoch milliseconds, which fromMap's long branch reads
                // back. An open bound is written as an absent key.
                map.Add(START, DateUtilities.ToJavaTime(getStart().Value));
            }
            Nullable<DateTime> endTime = getEnd();
            if (endTime != null)
            {
                map.Add(END, DateUtilities.ToJavaTime(getEnd().Value));
            }

            map.Add(PERIOD, getPeriod());
            return map;
		}

		/// <summary>
		///  Compares two timespans by period, start and end
		/// </summary>
		/// <param name="v1"> timespan first </param>
		/// <param name="v2"> timespan second </param>
		/// <returns> 0 if both timespans have the same period, start and end, -1 otherwise</returns>
        public int compare(Timespan v1, Timespan v2)
        {
            int comparison;
            // Two null periods count as equal. Null against non-null counts as different.
            if (v1.getPeriod() != null)
            {
                if (v2.getPeriod() != null)
                {
                    comparison = v1.getPeriod().CompareTo(v2.getPeriod());
                    if (comparison != 0)
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
            else if (v2.getPeriod() != null)
            {
                return -1;
            }

            int comparison1;
            if (v1.getStart() != null)
            {
                if (v2.getStart() != null)
                {
                    comparison1 = v1.getStart().Value.CompareTo(v2.getStart().Value);
                    if (comparison1 != 0)
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
            else if (v2.getStart() != null)
            {
                return -1;
            }

            int comparison2;
            if (v1.getEnd() != null)
            {
                if (v2.getEnd() != null)
                {
                    comparison2 = v1.getEnd().Value.CompareTo(v2.getEnd().Value);
                    if (comparison2 != 0)
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }
            }
            else if (v2.getEnd() != null)
            {
                return -1;
            }

            return 0;
        }

        public override String ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if (_start != null)
            {
                // An open bound becomes an empty field, which fromString reads back as open.
                sb.Append(DateUtilities.formatDateTime(_start.Value));
            }
            sb.Append(",");
            if (_end != null)
            {
                sb.Append(DateUtilities.formatDateTime(_end.Value));
            }
            sb.Append(",");
            if (_period != null)
            {
                sb.Append(_period);
            }

            return sb.ToString();
        }

        public static Timespan fromString(String value)
        {
            Timespan obj = new Timespan();
            // A null value throws NullReferenceException. Only exactly three tokens are parsed;
            // any other count, such as a period containing a comma, returns an unbounded span with
            // the default period. An unparseable date leaves that bound open instead of failing.
            String[] tokens = value.Split(",".ToCharArray());
            if (tokens.Length == 3)
            {
                if (tokens[0].Trim().Length > 0)
                {
                    try
                    {
                        obj._start = DateUtilities.parseDateTime(tokens[0]);
                    }
                    catch (Exception)
                    {
                        obj._start = null;
                    }
                }
                if (tokens[1].Trim().Length > 0)
                {
                    try
                    {
                        obj._end = DateUtilities.parseDateTime(tokens[1]);
                    }
                    catch (Exception)
                    {
                        obj._end = null;
                    }
                }
                // A blank period token keeps the default period. A non-blank token is stored
                // untrimmed.
                if (tokens[2].Trim().Length > 0)
                {
                    try
                    {
                        obj._period = tokens[2];
                    }
                    catch (Exception)
                    {
                        obj._period = null;
                    }
                }
            }
            return obj;
        }

	}
}
