using System;
using System.Collections.Generic;
using com.quararex.messagestore;
using com.quararex.metadata;
using com.quararex.types.primitives;

namespace com.quararex.types.properties.collections
{
			
	/// Collection of property updates keyed on the property name.
	public class PendingPropertyUpdatesByProperty : Dictionary<String, PropertyValueList>
	{
		private static DataShapeDefinition dataShape;

		/// <summary>
		/// One data shape (name, value, time, quality) is built once and shared by every table that
		/// toInfoTable returns.
		/// </summary>
		static PendingPropertyUpdatesByProperty() {

			dataShape = new DataShapeDefinition();
			dataShape.getFields().addFieldDefinition(new FieldDefinition("name",BaseTypes.STRING));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("value",BaseTypes.VARIANT));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("time",BaseTypes.DATETIME));
			dataShape.getFields().addFieldDefinition(new FieldDefinition("quality",BaseTypes.STRING));
		}

		private object _lock = new Object();
		/// The type of storage implementation used.
		private MessageStoreConfiguration.StoreType _storageType = MessageStoreConfiguration.StoreType.FOLD;
		private uint _valueListMaxItemsCount;


		private PendingPropertyUpdatesByProperty() {
		}

		/// Constructs an instance to accumulate changes.
		public PendingPropertyUpdatesByProperty(uint valueListMaxItemsCount) {
			_valueListMaxItemsCount = valueListMaxItemsCount;
		}

		/// Constructs an instance to retain a grouping of pending property values.
		public PendingPropertyUpdatesByProperty(PendingPropertyUpdatesByProperty updates) : base(updates) {
				
		}

		/// The storage type for these property updates.
		public MessageStoreConfiguration.StoreType StorageType
        {
            get
            {
                return _storageType;
            }
            set { _storageType = value; }
        }

        /// Appends the Property value to the Property's queue.
		/// <param name="propertyValue">The PropertyValue to be appended.</param>
		public void queuePropertyUpdate(PropertyValue propertyValue) {
			// _lock guards both the dictionary and the value lists it holds, so every reader and
			// writer below must take it.
			lock(_lock) {
				PropertyValueList propertyValueList = null;
				if (this.ContainsKey(propertyValue.getName()))
				{
					propertyValueList = this[propertyValue.getName()];
				}

				// This also covers a name that is mapped to a null list, which would otherwise be
				// passed over.
				if (propertyValueList == null) {
					propertyValueList = new PropertyValueList(_valueListMaxItemsCount);
					this.Add(propertyValue.getName(), propertyValueList);
				}

				propertyValueList.queuePropertyValue(propertyValue);
			}
		}

        /// Appends the Property to the Property's queue.
		/// <param name="property">The Property containing the values to be appended.</param>
		public void queuePropertyUpdate(Property property) {
			queuePropertyUpdate (new PropertyValue (property));
		}

		/// Removes any existing Property value in the Property's queue and stores the given value, unless the given value is older.
		/// <param name="propertyValue">The PropertyValue containing the value to be set.</param>
		public void setPropertyUpdate(PropertyValue propertyValue) {
			lock(_lock) {
				PropertyValueList propertyValueList = null;
				if (this.ContainsKey(propertyValue.getName()))
				{
				    propertyValueList = this[propertyValue.getName()];
				    // The list is emptied only when it is empty or its first entry is no newer
				    // than the given value. Equal times count as not newer. An older value leaves
				    // the existing entries in place before setPropertyValue runs.
				    if (propertyValueList.Count == 0 || propertyValueList[0].getVTQ().getTime() <= propertyValue.getVTQ().getTime())
				        propertyValueList.Clear();
				}
				else
				{
				    propertyValueList = new PropertyValueList(_valueListMaxItemsCount);
				    this.Add(propertyValue.getName(), propertyValueList);
				}

				propertyValueList.setPropertyValue(propertyValue);
			}
		}

		/// Removes any existing Property value in the Property's queue and stores the given value, unless the given value is older.
		/// <param name="property">The Property containing on the value to be set.</param>
		public void setPropertyUpdate(Property property) {
			setPropertyUpdate (new PropertyValue (property));
		}

		/// Converts the values into an InfoTable.
		/// <returns> InfoTable containing the values queued for this Property.</returns>
		public InfoTable toInfoTable() {
			InfoTable result = new InfoTable();

			result.setDataShape(dataShape);

			lock (_lock) {
				// Every list appends its rows to the same table. Holding the lock keeps the
				// dictionary from changing during the loop.
				foreach (PropertyValueList pvl in this.Values) {
				    pvl.toInfoTable(result);
				}
			}
			return result; 
		}

		/// Requests any pending updates and resets the values collecting for this property.
		/// <returns> PendingPropertyUpdatesByProperty containing the accumulated list of values for each property since the last call to this method.</returns>
		public PendingPropertyUpdatesByProperty drainPendingPropertyUpdates() {
			PendingPropertyUpdatesByProperty pendingPropertyUpdates = null;

			lock(_lock) {
				// The copy holds the same value list objects, not clones. It has a max item count
				// of 0 and the default FOLD storage type. Clear below removes only the keys, so
				// the drained lists stay intact.
				pendingPropertyUpdates = new PendingPropertyUpdatesByProperty(this);

				this.Clear();
			}
			if (pendingPropertyUpdates == null) {
				pendingPropertyUpdates = new PendingPropertyUpdatesByProperty(_valueListMaxItemsCount);
			}

			return pendingPropertyUpdates;
		}

		/// Restores a previously drained set of property updates.
		/// <param name="updates">The pending property updates to be replaced.</param>
		public void replacePropertyUpdates(PendingPropertyUpdatesByProperty updates) {
			PropertyValueList updatesList;
			lock (_lock) {
				// The nested queue and set calls take _lock again. Monitor locks are re-entrant on
				// the same thread, so this does not deadlock.
				foreach (String key in updates.Keys) {
					updatesList = updates[key];
					if (this.ContainsKey(key)) {
						this[key].replaceInQueue(updatesList);
						continue;
					}
					foreach (PropertyValue pv in updatesList) {
						// FOLD keeps each value in the queue. Any other storage type keeps only
						// the latest value per property.
						if (StorageType == MessageStoreConfiguration.StoreType.FOLD) {
							this.queuePropertyUpdate(pv);
						} else {
							this.setPropertyUpdate(pv);
						}
					}
				}
			}
		}
	}
}
