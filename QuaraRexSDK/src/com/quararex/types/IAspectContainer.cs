/*
 * Declares read and write access to an object's aspect collection.
 */
using com.quararex.types.collections;

namespace com.quararex.types
{
    public interface IAspectContainer
    {
        AspectCollection getAspects();

        void setAspects(AspectCollection aspects);
    }
}
