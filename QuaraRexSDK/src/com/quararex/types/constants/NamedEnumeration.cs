using System;
using System.Collections.Generic;

namespace com.quararex.types.constants
{
	/// <summary>
	/// A Java-style enumeration: its values are the instances of T, each with a name(), found by valueOf(), ordered as declared.
	/// </summary>
	public abstract class NamedEnumeration<T> : IComparable where T : NamedEnumeration<T>
	{
		/// <summary>
		/// A static field of a generic class exists once per T, so each enumeration keeps its own
		/// list; a value's ordinal is its index here, in declaration order.
		/// </summary>
		private static readonly List<T> _values = new List<T>();

		private readonly string _name;
		private readonly int _ordinal;

		protected NamedEnumeration(string name)
		{
			_name = name;
			_ordinal = _values.Count;
			_values.Add((T)this);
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
			return _ordinal.CompareTo(((T)other)._ordinal);
		}

		public static T valueOf(string name)
		{
			T value = _values.Find(v => v._name == name);
			if (value == null)
			{
				throw new ArgumentException("No " + typeof(T).Name + " named " + name);
			}
			return value;
		}
	}
}
