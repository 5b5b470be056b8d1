/*
 * Declares read and write access to an object's name and description.
 */
using System;

namespace com.quararex.types
{
    public interface INamedObject
    {
        String getName();

        void setName(String name);

        String getDescription();

        void setDescription(String description);
    }
}
