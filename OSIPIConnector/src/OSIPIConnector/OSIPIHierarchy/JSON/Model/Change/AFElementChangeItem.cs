/*
 * Pairs an element record and its modification label with its attribute-level changes, so
 * attributes appear only as change items and not inside the element itself.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace OSIPIConnector.OSIPIHierarchy.JSON.Model.Change
{
    [DataContract]
    internal class AFElementChangeItem : ChangeItem
    {
        [DataMember]
        public AFElementJson Item { get; set; }
        [DataMember]
        public ICollection<AFAttributeChangeItem> AttributeChangeItems { get; set; }


        public AFElementChangeItem(AFElementJson item, string modificationType, ICollection<AFAttributeChangeItem> attributeChangeItems) : base(modificationType)
        {
            this.Item = item;
            // Replaces the list on the passed object itself, so any other reference to that
            // AFElementJson also sees an empty attribute list from here on.
            this.Item.Attributes = new List<AFAttributeJson>();
            this.AttributeChangeItems = attributeChangeItems;
        }
    }
}
