namespace com.quararex.types.data.filters
{
    public class Comparators
    {
        /// <summary>
        /// The comparisons of a RangeFilter, by their RangeFilter constants.
        /// </summary>
        public enum RangeComparators
        {
            /// <summary>
            /// Tied to RangeFilter.EQUALS, so the value is 0.
            /// </summary>
            equals = RangeFilter.EQUALS
        }
    }
}
