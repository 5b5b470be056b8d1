/*
 * Snapshot of an AF element template and its attribute templates in data-contract form, compared
 * by value. The constructor copies the template's fields and turns each attribute template into an
 * AFAttributeJson. Equals compares the two attribute collections regardless of order, then the
 * template's own fields.
 */
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace OSIPIConnector.OSIPIHierarchy.JSON.Model
{
    [DataContract]
    internal class AFElementTemplateJson : IEquatable<AFElementTemplateJson>
    {
        [DataMember]
        public string UniqueID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public ICollection<AFAttributeJson> Attributes { get; set; }

        public AFElementTemplateJson(AFElementTemplate template)
        {
            ICollection<AFAttributeJson> attributeJsons = new List<AFAttributeJson>();
            foreach (AFAttributeTemplate attribute in template.AttributeTemplates)
            {
                attributeJsons.Add(new AFAttributeJson(
                    attribute.Name,
                    attribute.Description,
                    attribute.CategoriesString,
                    attribute.Type != null ? attribute.Type.Name : "String",
                    attribute.DefaultUOM != null ? attribute.DefaultUOM.Name : ""));
            }

            this.UniqueID = template.UniqueID;
            this.Name = template.Name;
            this.Description = template.Description;
            this.Category = template.CategoriesString;
            this.Attributes = attributeJsons;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AFElementTemplateJson);
        }

        public bool Equals(AFElementTemplateJson other)
        {
            // Unequal counts end the check before the attribute scan, in which each Contains call
            // walks the other list.
            if (other == null || other.Attributes.Count != this.Attributes.Count)
                return false;
            foreach (AFAttributeJson attribute in this.Attributes)
            {
                // Contains uses AFAttributeJson.Equals, so order does not matter: attributes [A,
                // B] equal [B, A].
                if (other.Attributes.Contains(attribute) == false)
                    return false;
            }
            return this.UniqueID == other.UniqueID &&
                        this.Name == other.Name &&
                        this.Description == other.Description &&
                        this.Category == other.Category;
        }

        public override int GetHashCode()
        {
            // Hashed by UniqueID alone, which equal objects share.
            return EqualityComparer<string>.Default.GetHashCode(this.UniqueID);
        }
    }
}
