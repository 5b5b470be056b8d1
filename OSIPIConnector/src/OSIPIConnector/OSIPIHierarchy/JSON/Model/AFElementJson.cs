/*
 * Captures one AF element as a flat, serializable record: identity, descriptive text, parent and
 * template IDs, and an AFAttributeJson entry for every attribute of the element. Equality compares
 * all these fields plus the attributes as an unordered set, and HierarchyComparator relies on it
 * through Contains to tell unchanged elements from changed ones. The hash uses UniqueID alone, so
 * records that differ only in content still share a hash.
 */
using OSIsoft.AF.Asset;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace OSIPIConnector.OSIPIHierarchy.JSON.Model
{
    [DataContract]
    internal class AFElementJson : IEquatable<AFElementJson>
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
        public string ParentID { get; set; }

        [DataMember]
        public string TemplateID { get; set; }

        [DataMember]
        public ICollection<AFAttributeJson> Attributes { get; set; }

        public AFElementJson() {}

        public AFElementJson(string uniqueID, string name, string description, string category, string parentID, string templateID, List<AFAttributeJson> attributes)
        {
            UniqueID = uniqueID;
            Name = name;
            Description = description;
            Category = category;
            ParentID = parentID;
            TemplateID = templateID;
            Attributes = attributes;
        }

        public AFElementJson(OSIsoft.AF.Asset.AFElement element)
        {
            // An empty string, not null, stands for a missing template and likewise for a missing
            // parent, so root and template-less elements serialize with empty IDs.
            string templateId = string.Empty;
            if (element.Template != null)
                templateId = element.Template.UniqueID;

            string parentId = string.Empty;
            if (element.Parent != null)
                parentId = element.Parent.UniqueID;

            ICollection<AFAttributeJson> attributeJsons = new List<AFAttributeJson>();
            foreach (AFAttribute attribute in element.Attributes)
            {
                // Reads the attribute's current value; its quality and whether it holds anything
                // choose the branch below.
                AFValue afValue = attribute.GetValue();
                if (afValue.IsGood && afValue.Value != null)
                {
                    //Information Available
                    string value = "";
                    if (afValue != null)
                        value = afValue.Value.ToString();

                    // Good values with content keep the attribute's own type name, falling back to
                    // String when the attribute has no type.
                    string attributeType = "String";
                    if (attribute.Type != null)
                        attributeType = attribute.Type.Name;

                    string defaultUnitsName = "";
                    if (attribute.DefaultUOM != null)
                        defaultUnitsName = attribute.DefaultUOM.Name;

                    // The record is built from name, description, categories, type name and unit
                    // name only.
                    AFAttributeJson attributeJson = new AFAttributeJson(
                        attribute.Name,
                        attribute.Description,
                        attribute.CategoriesString,
                        attributeType,
                        defaultUnitsName);

                    attributeJsons.Add(attributeJson);
                }
                else
                {
                    string value = "AF attribute 'Bad Quality' or null AF value.";
                    // Bad-quality or empty values still produce an entry, but their type is always
                    // recorded as String.
                    string attributeType = "String";

                    string defaultUnitsName = "";
                    if (attribute.DefaultUOM != null)
                        defaultUnitsName = attribute.DefaultUOM.Name;

                    AFAttributeJson attributeJson = new AFAttributeJson(
                        attribute.Name,
                        attribute.Description,
                        attribute.CategoriesString,
                        attributeType,
                        defaultUnitsName);

                    attributeJsons.Add(attributeJson);
                }
            }

            this.UniqueID = element.UniqueID;
            this.Name = element.Name;
            this.Description = element.Description;
            this.Category = element.CategoriesString;
            this.ParentID = parentId;
            this.TemplateID = templateId;
            this.Attributes = attributeJsons;
        }

        public override bool Equals(object obj)
        {
            // Routes object equality to the typed overload, which is also what List.Contains uses
            // through IEquatable.
            return obj is AFElementJson && Equals(obj as AFElementJson);
        }

        public bool Equals(AFElementJson other)
        {

            // Attributes compare as a set: equal counts, and each of this element's attributes
            // found in the other by AFAttributeJson equality.
            if (other.Attributes.Count != this.Attributes.Count)
                return false;
            foreach (AFAttributeJson otherAttribute in this.Attributes)
            {
                if (other.Attributes.Contains(otherAttribute) == false)
                    return false;
            }
            // Plain string equality, so null and empty string count as different.
            return  this.UniqueID == other.UniqueID &&
                        this.Name == other.Name &&
                        this.Description == other.Description &&
                        this.Category == other.Category &&
                        this.ParentID == other.ParentID &&
                        this.TemplateID == other.TemplateID;
        }

        public override int GetHashCode()
        {
            // Depends only on UniqueID, which stays consistent with Equals because equal records
            // always have the same ID.
            return 494236115 + EqualityComparer<string>.Default.GetHashCode(this.UniqueID);
        }
    }
}
