/*
 * Declares read and write access to an object's category string.
 */
using System;

namespace com.quararex.metadata
{
    public interface ICategorizedObject
    {
        String getCategory();

        void setCategory(String value);
    }
}
