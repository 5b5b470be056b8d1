using System;
using System.Collections.Generic;
using com.quararex.metadata;
using com.quararex.types.primitives;
using com.quararex.types.collections;
using com.quararex.common.utils;

namespace com.quararex.types.events
{
	public class EventOccurrence : EventDescriptor
	{
		/// <summary>
		/// One shape instance is shared by every occurrence and returned as is by getDataShape, so
		/// changing it affects all callers.
		/// </summary>
		private static DataShapeDefinition dataShape;
		private DateTime _eventTime = new DateTime();
		private InfoTable _data;

		static EventOccurrence()
		{
			dataShape = new DataShapeDefinition();
			dataShape.getFields().addFieldDefinition(new FieldDefinition("eventName", BaseTypes.STRING));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("eventTime", BaseTypes.DATETIME));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("source", BaseTypes.STRING));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("sourceProperty", BaseTypes.STRING));
			// These field names must match the keys added in getPayload, or the payload row will
			// not fit the shape.
			dataShape.getFields().addFieldDefinition(new FieldDefinition("eventData", BaseTypes.INFOTABLE));
		}

		public EventOccurrence() { }

		/**
		 * 
		 * An event occurrence contains details about an event which
		 * has been triggered. It contains the event name, event
		 * timestamp, an optional source name and payload of data about
		 * the event.
		 * 
		 * @param eventName
		 *            Event name.
		 * @param source
		 *            Queue source -- should be null if not available.
		 * @param eventData
		 *            Event data table
		 */
		public EventOccurrence(string eventName, string source, string sourceProperty, DateTime eventTime, ValueCollection data)
		{
			this._eventName = eventName;

			// A null source or sourceProperty leaves the value already held by the base
			// descriptor.
			if (source != null)
				this._source = source;

			if (sourceProperty != null)
				this._sourceProperty = sourceProperty;
            
			this._eventTime = eventTime;
			// The given collection is converted to an InfoTable here, so the event stores a table
			// rather than the caller's collection.
			this._data = data.toInfoTable();
		}

		public EventOccurrence(string eventName, DateTime eventTime, ValueCollection data)
		{
			this._eventName = eventName;
			this._eventTime = eventTime;
			this._data = data.toInfoTable();
		}

		public void setEventTime(DateTime value) 
		{
			_eventTime = value;
		}

		public DateTime getEventTime()
		{
			return _eventTime;
		}

		public void setEventData(InfoTable value)
		{
			_data = value;
		}

		public InfoTable getEventData()
		{
			return _data;
		}

		/**
		 * This method creates a generic service definition object which
		 * allows events to be treated as services. The service
		 * definition defines fields for event name, source and
		 * timestamp, but has no output parameters.
		 * 
		 * Once an event has been fired, the event can be viewed as a
		 * remote invocation of a service with a list of input parameters.
		 * 
		 * @return Event service definition object
		 */
		public static ServiceDefinition createGenericServiceDefinition()
		{
			// These parameters follow the shared shape but leave out eventData. The service view
			// carries only the descriptive fields.
			ServiceDefinition result = new ServiceDefinition();
			result.getParameters().addFieldDefinition(new FieldDefinition("eventName", "Event name", BaseTypes.STRING));
			result.getParameters().addFieldDefinition(new FieldDefinition("eventTime", "Event timestamp", BaseTypes.DATETIME));
			result.getParameters().addFieldDefinition(new FieldDefinition("source", "Source thing name", BaseTypes.STRING));
			result.getParameters().addFieldDefinition(new FieldDefinition("sourceProperty", "Source Property (for data change events)", BaseTypes.STRING));
			return result;
		}

		/// <summary>
		/// Names, time and source are copied directly. The event data is cloned only when present,
		/// so a null payload stays null in the copy.
		/// </summary>
		public EventOccurrence clone()
		{
			EventOccurrence result = new EventOccurrence();
			result.setEventName(getEventName());
			result.setEventTime(getEventTime());
			result.setSource(getSource());
			result.setSourceProperty(getSourceProperty());
			if (getEventData() != null)
				result.setEventData((InfoTable)this.getEventData().Clone());
			return result;
		}

		public static DataShapeDefinition getDataShape()
		{
			return dataShape;
		}

		/**
		 * getPayloadAsInfoTable
		 *
		 * @return InfoTable Payload as an Infotable
		 */
		public InfoTable getPayloadAsInfoTable()
		{
			// Builds a one-row table using the shared shape, with the row taken from getPayload.
			InfoTable result = new InfoTable();
			result.setDataShape(getDataShape());
			result.addRow(this.getPayload());
			return result;
		}

		public ValueCollection getPayload()
		{
			ValueCollection result = new ValueCollection();
			result.Add("eventName", new StringPrimitive(this._eventName));
			result.Add("eventTime", new DatetimePrimitive(this._eventTime));
			result.Add("source", new StringPrimitive(this._source));
			result.Add("sourceProperty", new StringPrimitive(this._sourceProperty));
			result.Add("eventData", new InfoTablePrimitive(this._data));
			return result;
		}
	}
}
