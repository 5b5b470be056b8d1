/*
 * Holds virtual things keyed by name and converts them to and from a JSON object in which each
 * property holds one thing's JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using com.quararex.types.collections;
using com.quararex.metadata;

namespace com.quararex.communications.client.things
{
    public class VirtualThingCollection : NamedObjectCollection<VirtualThing>
    {
        public static VirtualThingCollection fromJSON(object obj)
        {
            // Throws InvalidCastException if obj is not a JObject. Each property value must also
            // be a JObject.
            JObject jObject = (JObject)obj;
            VirtualThingCollection vtCollection = new VirtualThingCollection();

			foreach (KeyValuePair<string, JToken> jProps in jObject)
			{

				VirtualThing vThing = VirtualThing.fromJSON((JObject)jProps.Value);
                // The key comes from the thing's own name, not from the JSON property name. A
                // duplicate name makes Add throw.
                vtCollection.Add(vThing.getName(), vThing);
			}
            return vtCollection;
        }

        public JObject toJSON()
        {
            JObject jObject = JSONUtilities.createJSON();

			foreach (VirtualThing vThing in Values)
			{

				jObject.Add(vThing.getName(), vThing.toJSON());
			}

            return jObject;
        }

        public List<string> getBindingNames()
        {
            List<string> theList = new List<string>();

			foreach (VirtualThing vThing in Values)
			{
				theList.Add(vThing.getBindingName());
			}

			// Sorted so the result does not depend on the dictionary's enumeration order.
			theList.Sort();

            return theList;
        }
    }
}
