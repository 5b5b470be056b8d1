/*
 * Serializable description of one attribute template, compared by value. Equals requires all five
 * strings to match exactly, case included, and AFElementTemplateJson.Equals relies on this through
 * Contains.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace OSIPIConnector.OSIPIHierarchy.JSON.Model
{
    [DataContract]
    internal class AFAttributeJson : IEquatable<AFAttributeJson>
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string DefaultUOM { get; set; }

        public AFAttributeJson(string name, string description, string category, string type, string defaultUOM)
        {
            Name = name;
            Description = description;
            Category = category;
            Type = type;
            DefaultUOM = defaultUOM;
        }

        /// <summary>
        /// Null or any other type gives false through the typed overload.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as AFAttributeJson);
        }

        /// <summary>
        /// String == compares ordinally, so two null fields count as equal.
        /// </summary>
        public bool Equals(AFAttributeJson other)
        {
            return other != null &&
                        this.Name == other.Name &&
                        this.Description == other.Description &&
                        this.Category == other.Category &&
                        this.Type == other.Type &&
                        this.DefaultUOM == other.DefaultUOM;
        }

        public override int GetHashCode()
        {
            // Only Name is hashed, which agrees with Equals since equal objects share a Name; a
            // null Name hashes to 0.
            return EqualityComparer<string>.Default.GetHashCode(this.Name);
        }
    }
}
