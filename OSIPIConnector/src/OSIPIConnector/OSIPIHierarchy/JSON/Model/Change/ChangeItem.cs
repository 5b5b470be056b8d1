/*
 * Abstract base for serialized change records, holding the modification type string that the
 * constants offer as Added, Deleted or Modified; the constructor stores any value unchecked.
 */
using System.Runtime.Serialization;

namespace OSIPIConnector.OSIPIHierarchy.JSON.Model.Change
{
    [DataContract]
    abstract class ChangeItem
    {
        public const string MODIFICATION_TYPE_ADD = "Added";
        public const string MODIFICATION_TYPE_DELETE = "Deleted";
        public const string MODIFICATION_TYPE_MODIFIED = "Modified";

        [DataMember]
        public string ModificationType { get; set; }

        protected ChangeItem(string modificationType)
        {
            this.ModificationType = modificationType;
        }
    }
}
