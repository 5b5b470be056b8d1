/*
 * Keeps the common service names as string constants, so that callers share one spelling of each.
 */
namespace com.quararex.communications.common
{
    public class CommonServiceNames
    {
        public const string GETMETADATA_SERVICE = "GetMetadata";
        public const string NOTIFYPROPERTYUPDATE_SERVICE = "NotifyPropertyUpdate";
        public const string GETPROPERTYSUBSCRIPTIONS_SERVICE = "GetPropertySubscriptions";
        public const string GETEVENTSUBSCRIPTIONS_SERVICE = "GetEventSubscriptions";
        public const string GETEDGETHINGS_SERVICE = "GetEdgeThings";

    }
}
