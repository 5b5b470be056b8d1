/*
 * Wraps one AFAttributeJson with a modification label so attribute differences can be serialized
 * as part of a change set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace OSIPIConnector.OSIPIHierarchy.JSON.Model.Change
{
    [DataContract]
    internal class AFAttributeChangeItem : ChangeItem
    {
        [DataMember]
        public AFAttributeJson Item { get; set; }


        public AFAttributeChangeItem(AFAttributeJson item, string modificationType) : base(modificationType)
        {
            this.Item = item;
        }

        /// <summary>
        /// Tags every attribute with the same label and keeps input order; an empty input gives an
        /// empty list. The comparator calls it with "Added" for elements and templates that are
        /// wholly new.
        /// </summary>
        public static List<AFAttributeChangeItem> ParseAFAttributeJsonCollection(ICollection<AFAttributeJson> attributeJsons, string modification)
        {
            List<AFAttributeChangeItem> result = new List<AFAttributeChangeItem>();
            foreach (AFAttributeJson item in attributeJsons)
            {
                result.Add(new AFAttributeChangeItem(item, modification));
            }
            return result;
        }
    }
}
