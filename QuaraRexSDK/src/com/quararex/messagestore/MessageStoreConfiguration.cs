using System;

namespace com.quararex.messagestore
{
    public class MessageStoreConfiguration {
        public enum StoreType {
            ALL,
            FOLD,
            STORE_AND_FORWARD
        }
        bool _isPersistent;
        /// <summary>
        /// Defaults to FOLD so the parameterless constructor yields FOLD; IsPersistent starts false
        /// as an unset bool.
        /// </summary>
        StoreType _storageType = StoreType.FOLD;

        /// <summary>
        /// Constructor with No Arguments
        /// Sets Storage Type into FOLD and IsPersistent to false
        /// </summary>
        public MessageStoreConfiguration() {
        }
        /// <summary>
        /// Parameter Constructor to be used with Instance.
        /// </summary>
        public MessageStoreConfiguration(StoreType storageType, bool isPersistent) {
            // Goes through the property setter, while the storage type is written to its field
            // directly.
            this.IsPersistent = isPersistent;
            this._storageType = storageType;
        }
        public bool IsPersistent {
            get {
                return this._isPersistent;
            }
            set {
                this._isPersistent = value;
            }
        }
        public StoreType StorageType {
            get {
                return this._storageType;
            }
            set {
                this._storageType = value;
            }
        }
    }
}
