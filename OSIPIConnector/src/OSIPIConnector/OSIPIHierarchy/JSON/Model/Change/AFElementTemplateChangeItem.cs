/*
 * Pairs one element template snapshot with its change kind and its attribute-level changes, so the
 * set can be serialized as a data contract inside a change set.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace OSIPIConnector.OSIPIHierarchy.JSON.Model.Change
{
    [DataContract]
    class AFElementTemplateChangeItem : ChangeItem
    {
        [DataMember]
        public AFElementTemplateJson Item { get; set; }
        [DataMember]
        public ICollection<AFAttributeChangeItem> AttributeChangeItems { get; set; }

        public AFElementTemplateChangeItem(AFElementTemplateJson item, string modificationType, ICollection<AFAttributeChangeItem> attributeChangeItems) : base(modificationType)
        {
            Item = item;
            // The template's own attribute list is replaced with an empty one, so attribute
            // changes reach the output only through AttributeChangeItems; a null item throws here.
            Item.Attributes = new List<AFAttributeJson>();
            AttributeChangeItems = attributeChangeItems;
        }
    }
}
