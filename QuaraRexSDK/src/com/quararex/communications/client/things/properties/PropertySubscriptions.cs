/*
 * Stores each property subscription's change threshold and change type, keyed by property name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using com.quararex.types.constants;

namespace com.quararex.communications.client.things.properties
{
    public class PropertySubscription
    {
        public PropertySubscription(double threshold, string type)
        {
            _threshold = threshold;
            // Any failure in valueOf, for example an unknown or null type string, falls back to
            // DataChangeType.ALWAYS.
            try
            {
                _type = DataChangeType.valueOf(type);
            }
            catch (Exception)
            {
                _type = DataChangeType.ALWAYS;
            }
        }

        public com.quararex.types.constants.DataChangeType getDataChangeType()
        {
            return _type;
        }

        public double getDataChangeThreshold()
        {
            return _threshold;
        }

        public double _threshold;
        public DataChangeType _type;
    }

    public class PropertySubscriptionCollection : Dictionary<string, PropertySubscription>
    {
        public bool hasSubscription(string name)
        {
            return ContainsKey(name);
        }

        public void addSubscription(string name, PropertySubscription subscription)
        {
            // Add throws ArgumentException if the name is already subscribed.
            Add(name, subscription);
        }

        public void removeSubscription(string name)
        {
            // Removing an absent name is silently ignored.
            if (ContainsKey(name))
            {
                Remove(name);
            }
        }

        public PropertySubscription getSubscription(string name)
        {
            // The indexer throws KeyNotFoundException for an unknown name, so check
            // hasSubscription first.
            return this[name];
        }
    }
}
