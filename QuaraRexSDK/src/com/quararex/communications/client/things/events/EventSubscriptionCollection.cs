/*
 * Tracks subscribed event names as a set. Adding a name twice keeps one entry, and removing an
 * absent name does nothing.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace com.quararex.communications.client.things.events
{
    public class EventSubscriptionCollection : HashSet<string>
    {
        public void addSubscription(string name)
        {
            Add(name);
        }

        public void removeSubscription(string name)
        {
            Remove(name);
        }

        public bool isSubscribed(string name)
        {
            return Contains(name);
        }
    }
}
