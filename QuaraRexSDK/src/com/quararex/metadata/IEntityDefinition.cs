/*
 * Declares a named entity that exposes its thing shape definition.
 */
using com.quararex.types;

namespace com.quararex.metadata
{
    public interface IEntityDefinition : INamedObject
    {
        ThingShapeDefinition getMetadata();
    }
}
