using com.quararex.types.collections;

namespace com.quararex.types.properties.collections {
	/// Class that supports a set of property names with the property objects being the values
	public class PropertyCollection : NamedObjectCollection<Property> {
		/// <summary>
		/// Empty body: construction is left entirely to the base collection.
		/// </summary>
		public PropertyCollection() : base() {
			
		}
	}
}
