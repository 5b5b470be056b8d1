/*
 * Maps the name, description, category and aspect fields that definitions share to and from XML
 * attributes and JSON members. Each read sets every field it handles, even when the source lacks
 * it, so a read replaces earlier values rather than merging with them.
 */
using System;
using System.Xml;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using Newtonsoft.Json.Linq;

namespace com.quararex.common.utils
{
	/// <summary>
	/// Reads and writes the name, description, category and aspects that definitions share,
	/// as XML attributes (aspects as an "aspects" child element) and as JSON members.
	/// </summary>
	public class SerializationUtilities
	{
		public static void readNameFromXML(XmlElement element, INamedObject obj)
		{
			// GetAttribute returns an empty string for a missing attribute, so XML reads never set
			// null.
			obj.setName(element.GetAttribute("name"));
			obj.setDescription(element.GetAttribute("description"));
		}

		public static void writeNameToXML(XmlElement element, INamedObject obj)
		{
			// Null values are written as empty attributes, which read back as empty strings.
			element.SetAttribute("name", obj.getName() ?? "");
			element.SetAttribute("description", obj.getDescription() ?? "");
		}

		public static void readCategoryFromXML(XmlElement element, ICategorizedObject obj)
		{
			obj.setCategory(element.GetAttribute("category"));
		}

		public static void writeCategoryToXML(XmlElement element, ICategorizedObject obj)
		{
			element.SetAttribute("category", obj.getCategory() ?? "");
		}

		public static void readAspectsFromXML(XmlElement element, IAspectContainer obj)
		{
			readAspectsFromXML(element, obj, BaseTypes.STRING);
		}

		public static void readAspectsFromXML(XmlElement element, IAspectContainer obj, BaseTypes baseType)
		{
			AspectCollection aspects = new AspectCollection();
			XmlElement aspectsElement = element["aspects"];
			if (aspectsElement != null)
			{
				foreach (XmlAttribute aspect in aspectsElement.Attributes)
				{
					// Aspects that depend on the definition's type are converted with baseType;
					// all others use the type registered for their name.
					aspects.Add(aspect.Name, BaseTypes.ConvertToPrimitive(aspect.Value, Aspects.isTypeSpecific(aspect.Name) ? baseType : Aspects.getAspectType(aspect.Name)));
				}
			}
			// Set even without an aspects element, so obj always ends up with a collection,
			// possibly empty.
			obj.setAspects(aspects);
		}

		public static void writeAspectsToXML(XmlElement element, IAspectContainer obj)
		{
			AspectCollection aspects = obj.getAspects();
			// No element is written for null or empty aspects, and reading then yields an empty
			// collection, so both cases read back alike.
			if (aspects == null || aspects.Count == 0)
			{
				return;
			}
			XmlElement aspectsElement = element.OwnerDocument.CreateElement("aspects");
			foreach (string key in aspects.Keys)
			{
				aspectsElement.SetAttribute(key, aspects.getPrimitive(key).getStringValue());
			}
			element.AppendChild(aspectsElement);
		}

		public static void readNameFromJSON(JObject json, INamedObject obj)
		{
			obj.setName(json.Value<string>("name"));
			// A missing name reads as null, a missing description as an empty string.
			obj.setDescription(json.Value<string>("description") ?? "");
		}

		public static void writeNameToJSON(JObject json, INamedObject obj)
		{
			json["name"] = obj.getName();
			json["description"] = obj.getDescription();
		}

		public static void readCategoryFromJSON(JObject json, ICategorizedObject obj)
		{
			obj.setCategory(json.Value<string>("category"));
		}

		public static void writeCategoryToJSON(JObject json, ICategorizedObject obj)
		{
			json["category"] = obj.getCategory();
		}

		public static void readAspectsFromJSON(JObject json, IAspectContainer obj, BaseTypes baseType)
		{
			// The cast gives null for a missing member or a non-object value, and both lead to an
			// empty collection.
			JObject aspects = json["aspects"] as JObject;
			obj.setAspects(aspects == null ? new AspectCollection() : AspectCollection.fromJSON(aspects, baseType));
		}

		public static void writeAspectsToJSON(JObject json, IAspectContainer obj)
		{
			AspectCollection aspects = obj.getAspects();
			// Null aspects are written as an empty object, which reads back as an empty
			// collection.
			json["aspects"] = aspects == null ? new JObject() : aspects.toJSON();
		}
	}
}
