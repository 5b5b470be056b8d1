using System;
using System.Collections.Generic;

namespace com.quararex.types.constants
{
	/// <summary>
	/// When a changed property value is pushed (a Java-style enumeration: name(), valueOf()).
	/// </summary>
	public sealed class DataChangeType : IComparable
	{
		private static readonly List<DataChangeType> _values = new List<DataChangeType>();

		public static readonly DataChangeType ALWAYS = new DataChangeType("ALWAYS");
		public static readonly DataChangeType NEVER = new DataChangeType("NEVER");
		public static readonly DataChangeType ON = new DataChangeType("ON");
		public static readonly DataChangeType OFF = new DataChangeType("OFF");
		public static readonly DataChangeType VALUE = new DataChangeType("VALUE");

		private readonly string _name;
		private readonly int _ordinal;

		private DataChangeType(string name)
		{
			_name = name;
			_ordinal = _values.Count;
			_values.Add(this);
		}

		public string name()
		{
			return _name;
		}

		public override string ToString()
		{
			return _name;
		}

		public int CompareTo(object other)
		{
			return _ordinal.CompareTo(((DataChangeType)other)._ordinal);
		}

		public static DataChangeType valueOf(string name)
		{
			DataChangeType value = _values.Find(v => v._name == name);
			if (value == null)
			{
				throw new ArgumentException("No DataChangeType named " + name);
			}
			return value;
		}
	}
}
