/*
 * Holds a snapshot of AF elements as a serializable collection of AFElementJson and moves it to
 * and from JSON. It is built either from live AF elements, converting each one through
 * AFElementJson, or by reading a file with FromFile. ToJsonFile and ToJsonString write it with
 * DataContractJsonSerializer, where only the Elements member is part of the contract.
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
    internal class AFElementHierarchyJson : JsonHierarchy
    {
        [DataMember]
        public ICollection<AFElementJson> Elements { get; set; }

        public AFElementHierarchyJson() {}

        public AFElementHierarchyJson(List<AFElementJson> elements)
        {
            Elements = elements;
        }

        /// <summary>
        /// Converts in enumeration order; each conversion reads the element's attribute values, so
        /// this is where live AF values are fetched.
        /// </summary>
        public AFElementHierarchyJson(ICollection<OSIsoft.AF.Asset.AFElement> elements)
        {
            ICollection<AFElementJson> elementJsons = new List<AFElementJson>();
            foreach (OSIsoft.AF.Asset.AFElement element in elements)
            {
                AFElementJson elementJson = new AFElementJson(element);
                elementJsons.Add(elementJson);
            }
            Elements = elementJsons;
        }

        public override void ToJsonFile(string filePath)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(AFElementHierarchyJson));
            using (MemoryStream ms = new MemoryStream())
            {
                // FileMode.Create truncates any existing file, and the JSON is first serialized to
                // memory and then copied in, so a serialization failure leaves the file opened and
                // empty.
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    serializer.WriteObject(ms, this);
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.CopyTo(fs);
                }
            }
        }

        public override string GetFilename()
        {
            return "AFElementHierarchy";
        }

        public override string ToJsonString()
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(AFElementHierarchyJson));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, this);
                // DataContractJsonSerializer writes UTF-8 by default, so decoding as UTF8 gives
                // the same text back.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static AFElementHierarchyJson FromFile(string filePath)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(AFElementHierarchyJson));
            using (FileStream fs = new FileStream(filePath, FileMode.Open))
            {
                // FileMode.Open throws when the file is missing; the serializer is typed to this
                // class, so the object it returns has this type.
                return (AFElementHierarchyJson) serializer.ReadObject(fs);
            }
        }
    }
}
