/*
 * Declares a named thing that exposes its thing shape definition.
 */
using com.quararex.types;

namespace com.quararex.metadata {
	public interface IThingDefinition : INamedObject {

		ThingShapeDefinition getMetadata();

		
	}
}
