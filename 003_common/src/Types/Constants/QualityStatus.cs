using System;
using System.Collections.Generic;

namespace com.quararex.types.constants
{
	/// <summary>
	/// The quality of a value (a Java-style enumeration: name(), valueOf()).
	/// </summary>
	public sealed class QualityStatus : IComparable
	{
		private static readonly List<QualityStatus> _values = new List<QualityStatus>();

		public static readonly QualityStatus GOOD = new QualityStatus("GOOD");
		public static readonly QualityStatus UNKNOWN = new QualityStatus("UNKNOWN");

		private readonly string _name;
		private readonly int _ordinal;

		private QualityStatus(string name)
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
			return _ordinal.CompareTo(((QualityStatus)other)._ordinal);
		}

		public static QualityStatus valueOf(string name)
		{
			QualityStatus value = _values.Find(v => v._name == name);
			if (value == null)
			{
				throw new ArgumentException("No QualityStatus named " + name);
			}
			return value;
		}
	}
}
