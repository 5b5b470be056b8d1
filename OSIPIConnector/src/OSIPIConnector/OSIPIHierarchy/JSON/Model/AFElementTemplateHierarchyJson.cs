/*
 * Holds a snapshot of AF element templates as AFElementTemplateJson items and moves it to and from
 * JSON in the same way as the element hierarchy class. It can be built from live templates, from
 * an existing list, or straight from a file. The file path constructor loads through FromFile and
 * then chains to the copy constructor, which takes over the loaded Templates collection by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace OSIPIConnector.OSIPIHierarchy.JSON.Model
{
    [DataContract]
    internal class AFElementTemplateHierarchyJson : JsonHierarchy
    {
        [DataMember]
        public ICollection<AFElementTemplateJson> Templates { get; set; }

        public AFElementTemplateHierarchyJson() {}

        public AFElementTemplateHierarchyJson(ICollection<AFElementTemplateJson> templates)
        {
            Templates = templates;
        }


        /// <summary>
        /// Assigns the other instance's collection rather than copying it, so changes made through
        /// either object show in both.
        /// </summary>
        public AFElementTemplateHierarchyJson(AFElementTemplateHierarchyJson hierarchyJson) : this(hierarchyJson.Templates) {}


        /// <summary>
        /// Converts each live template in enumeration order.
        /// </summary>
        public AFElementTemplateHierarchyJson(ICollection<OSIsoft.AF.Asset.AFElementTemplate> templates)
        {
            List<AFElementTemplateJson> templateJsons = new List<AFElementTemplateJson>();
            foreach (OSIsoft.AF.Asset.AFElementTemplate template in templates)
            {
                AFElementTemplateJson templateJson = new AFElementTemplateJson(template);
                templateJsons.Add(templateJson);
            }
            Templates = templateJsons;
        }

        public override void ToJsonFile(string filePath)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(AFElementTemplateHierarchyJson));
            using (MemoryStream ms = new MemoryStream())
            {
                // FileMode.Create truncates an existing file; JSON goes to memory first and is
                // then copied into it.
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    serializer.WriteObject(ms, this);
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.CopyTo(fs);
                }
            }
        }

        /// <summary>
        /// Base name that HierarchyFilesManager combines with the Previous_ prefix and .json
        /// extension.
        /// </summary>
        public override string GetFilename()
        {
            return "AFElementTemplateHierarchy";
        }

        public override string ToJsonString()
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(AFElementTemplateHierarchyJson));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, this);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// A missing path throws from FileMode.Open, and malformed JSON throws from ReadObject.
        /// </summary>
        public static AFElementTemplateHierarchyJson FromFile(string filePath)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(AFElementTemplateHierarchyJson));
            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                return (AFElementTemplateHierarchyJson) serializer.ReadObject(fs);
            }
        }

        /// <summary>
        /// Chains through FromFile because a constructor cannot swap itself for the deserialized
        /// object; it has to take over that object's collection instead.
        /// </summary>
        public AFElementTemplateHierarchyJson(string filePath) : this(FromFile(filePath)) {}
    }
}
