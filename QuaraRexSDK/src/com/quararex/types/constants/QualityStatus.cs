/*
 * Declares two quality values; the registry is static per NamedEnumeration<T>, so GOOD and UNKNOWN
 * get ordinals 0 and 1 apart from other enumerations.
 */
namespace com.quararex.types.constants
{
	/// <summary>
	/// The quality of a value.
	/// </summary>
	public sealed class QualityStatus : NamedEnumeration<QualityStatus>
	{
		public static readonly QualityStatus GOOD = new QualityStatus("GOOD");
		public static readonly QualityStatus UNKNOWN = new QualityStatus("UNKNOWN");

		private QualityStatus(string name) : base(name)
		{
		}
	}
}
