/*
 * Declares five named values of a Java-style enumeration, numbered in declaration order, so ALWAYS
 * sorts first and VALUE last under CompareTo; valueOf finds each by exact name and throws on any
 * other.
 */
namespace com.quararex.types.constants
{
	/// <summary>
	/// When a changed property value is pushed.
	/// </summary>
	public sealed class DataChangeType : NamedEnumeration<DataChangeType>
	{
		public static readonly DataChangeType ALWAYS = new DataChangeType("ALWAYS");
		public static readonly DataChangeType NEVER = new DataChangeType("NEVER");
		public static readonly DataChangeType ON = new DataChangeType("ON");
		public static readonly DataChangeType OFF = new DataChangeType("OFF");
		public static readonly DataChangeType VALUE = new DataChangeType("VALUE");

		private DataChangeType(string name) : base(name)
		{
		}
	}
}
