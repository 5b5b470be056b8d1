/*
 * Defines the shared contract for hierarchy snapshots that can be saved to a file or turned into a
 * JSON string, plus a comparer that counts two attribute collections as equal when they have the
 * same count and every item of one appears in the other.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace OSIPIConnector.OSIPIHierarchy.JSON
{
    internal class AttributeEqualityComparer : IEqualityComparer<ICollection<Model.AFAttributeJson>>
    {
        public bool Equals(ICollection<Model.AFAttributeJson> x, ICollection<Model.AFAttributeJson> y)
        {
            // Only counts and membership are checked, so duplicates are not tallied: {a,a,b} and
            // {a,b,b} compare equal.
            if (x.Count != y.Count)
                return false;
            foreach (Model.AFAttributeJson item in x)
            {
                if (y.Contains(item) == false)
                    return false;
            }
            return true;
        }

        public int GetHashCode(ICollection<Model.AFAttributeJson> obj)
        {
            unchecked
            {
                // Folds each item's hash as current*31+hash from seed 487, with unchecked letting
                // overflow wrap; one item with hash 1 gives 487*31+1 = 15098.
                return obj.Aggregate(487, (current, item) => (current * 31) + item.GetHashCode());
            }
        }
    }

    [DataContract]
    internal abstract class JsonHierarchy : IJsonPersistable
    {
        /// <summary>
        /// Base name that HierarchyFilesManager combines with the Previous_ prefix and .json
        /// extension.
        /// </summary>
        public abstract string GetFilename();

        public abstract void ToJsonFile(string filePath);

        public abstract string ToJsonString();
    }
}
