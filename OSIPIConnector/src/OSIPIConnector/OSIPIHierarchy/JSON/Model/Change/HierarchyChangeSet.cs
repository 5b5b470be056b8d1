/*
 * Holds the template and element change lists and writes them as one JSON document, either to a
 * file or to a string, with the data contract JSON serializer. Only members marked as data
 * members, including those of the change items, appear in the output. GetFilename supplies a fixed
 * file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using System.IO;

namespace OSIPIConnector.OSIPIHierarchy.JSON.Model.Change
{
    [DataContract]
    class HierarchyChangeSet : JsonHierarchy
    {
        [DataMember]
        public ICollection<AFElementTemplateChangeItem> Templates { get; set; }
        [DataMember]
        public ICollection<AFElementChangeItem> Elements { get; set; }

        public HierarchyChangeSet(ICollection<AFElementTemplateChangeItem> templates, ICollection<AFElementChangeItem> elements)
        {
            Templates = templates;
            Elements = elements;
        }

        public override string GetFilename()
        {
            return "HierarchyChangeSet.json";
        }

        public override void ToJsonFile(string filePath)
        {
            DataContractJsonSerializer hierarchySerializer = new DataContractJsonSerializer(typeof(HierarchyChangeSet));
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // FileMode.Create overwrites any existing file at filePath.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    hierarchySerializer.WriteObject(memoryStream, this);
                    // WriteObject leaves the stream position at the end; without rewinding, CopyTo
                    // would copy nothing and the file would stay empty.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    memoryStream.CopyTo(fileStream);
                }
            }
        }

        public override string ToJsonString()
        {
            DataContractJsonSerializer hierarchySerializer = new DataContractJsonSerializer(typeof(HierarchyChangeSet));
            using (MemoryStream memoryStream = new MemoryStream())
            {
                hierarchySerializer.WriteObject(memoryStream, this);
                // ToArray returns the whole buffer whatever the position, so no rewind is needed;
                // the bytes are decoded as UTF-8.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }
    }
}
