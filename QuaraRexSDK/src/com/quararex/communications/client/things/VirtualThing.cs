using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.common.interfaces;
using static com.quararex.common.RESTAPIConstants;
using com.quararex.common.logging;
using com.quararex.common.processors;
using com.quararex.common.utils;
using com.quararex.communications.common;
using com.quararex.communications.client.things.collections;
using com.quararex.communications.client.things.events;
using com.quararex.communications.client.things.properties;
using com.quararex.types.data.util;
using com.quararex.messagestore;
using com.quararex.metadata;
using com.quararex.metadata.annotations;
using com.quararex.metadata.collections;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.constants;
using com.quararex.types.collections;
using com.quararex.types.events;
using com.quararex.types.events.collections;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using com.quararex.types.properties;
using com.quararex.types.properties.collections;

namespace com.quararex.communications.client.things 
{
	/// <summary>
	/// A VirtualThing is a logical entity that represents a physical device that may be 
	/// accessed and managed via its bound client. A VirtualThing is described using a
	/// Thing Shape Definition that lists the Properties, Services and Events; it has zero to
	/// many values for properties; it may be bound, meaning QuaraRex is aware of its being 
	/// present, or unbound. 
	/// </summary>
	public class VirtualThing : NamedObject, IEntityDefinition, IDataShapeDefinitionProvider
	{
		private static readonly TraceSource LOG = LoggerFactory.getLogger (typeof(VirtualThing));

		protected ConnectedThingClient _client;
		/// <summary>
		/// Binding name is used a a path so we need to create it based on rules.
		/// This name should be here but really is used as the value of the identifier.
		/// </summary>
		protected string _bindingName = null;
		/// <summary>
		/// This starts non-null so define* methods work before or without
		/// initializeFromAnnotations.
		/// </summary>
		protected ThingShapeDefinition _thingShape = new ThingShapeDefinition ();
		protected DataShapeDefinitionCollection _dataShapeDefinitions = new DataShapeDefinitionCollection ();
		protected string _identifier = "";

		protected bool _isBound;
		/// <summary>
		/// A new thing starts enabled and accepts requests until it is disabled.
		/// </summary>
		protected bool _isEnabled = true;

		protected PropertyCollection _properties = new PropertyCollection ();

		//used to determine if the push type requires a change.  This is set via any thread that write a property. 
		protected readonly PendingPropertyUpdatesByProperty _pendingUpdates;

		protected PendingEvents _pendingEvents = new PendingEvents ();
		protected PropertySubscriptionCollection _subscribedProperties = new PropertySubscriptionCollection ();
		protected EventSubscriptionCollection _subscribedEvents = new EventSubscriptionCollection ();
		protected ServiceProcessorCollection _serviceProcessors = new ServiceProcessorCollection ();

		protected MessageStoreConfiguration _messageStoreConfiguration = new MessageStoreConfiguration ();

		/// <summary>
		/// Default constructor
		/// </summary>
		public VirtualThing ()
			: this ((ConnectedThingClient)null)
		{

		}

		/// <summary>
		/// Constructor to build a virtual Thing which is not bound to a 
		/// </summary>
		/// <param name="client">Client.</param>
		public VirtualThing (ConnectedThingClient client)
			: this (null, null, client)
		{
		}

		/// <summary>
		/// Constructs a VirtualThing
		/// </summary>
		/// <param name="name">Name of VirtualThing</param>
		/// <param name="description">Description of VirtualThing</param>
		public VirtualThing (string name, string description)
			: this (name, description, null, null)
		{
		}

		/// <summary>
		/// Constructs a VirtualThing
		/// </summary>
		/// <param name="name">Name of VirtualThing</param>
		/// <param name="description">Description of VirtualThing</param>
		/// <param name="identifier">Identifier.</param>
		public VirtualThing (string name, string description, string identifier)
			: this (name, description, identifier, null)
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="client">Client.</param>
		public VirtualThing (string name, string description, ConnectedThingClient client)
			: this (name, description, null, client)
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="identifier">Identifier.</param>
		/// <param name="client">Client.</param>
		public VirtualThing (string name, string description, string identifier, ConnectedThingClient client)
			: base (name, description)
		{

			setIdentifier (identifier);
			_client = client;

			// Without a client, a default ClientConfigurator supplies the limit that sizes the
			// pending update collection.
			uint maxMessages = client == null ? new ClientConfigurator().MaxMessages :
						client.getClientConfigurator().MaxMessages;
			_pendingUpdates = new PendingPropertyUpdatesByProperty (maxMessages);
		}

		/// <summary>
		/// Gets the message store configuration.
		/// </summary>
		/// <returns>The message store configuration.</returns>
		public MessageStoreConfiguration getMessageStoreConfiguration ()
		{
			return (_messageStoreConfiguration);
		}

		#region Lifecycle methods
		//Lifecycle methods

		/// <summary>
		/// Synchronizes the state.  In practical terms this means
		/// reading all and writing all.
		/// </summary>
		public virtual void synchronizeState ()
		{
		}

		/// <summary>
		/// Called after the VirtualThing has been bound to a ConnectedThingClient
		/// </summary>
		public virtual void afterBinding ()
		{
		}

		/// <summary>
		/// Called after the VirtualThing has been unbound from a ConnectedThingClient
		/// </summary>
		public virtual void afterUnbinding ()
		{
		}

		/// <summary>
		/// Called after the VirtualThing has been enabled
		/// </summary>
		public virtual void afterEnable ()
		{
		}

		/// <summary>
		/// Called after the VirtualThing has been disabled
		/// </summary>
		public virtual void afterDisable ()
		{
		}

		/// <summary>
		/// Processes a request to rescan this Thing for new entities
		/// </summary>
		public virtual void processScanRequest ()
		{
		}

		#endregion

		#region binding membership
		/// <summary>
		/// Gets the Identifier.  This will be used in the binding.name path on the server
		/// </summary>
		/// <returns>The identifier.</returns>
		public string getIdentifier ()
		{
			return _identifier;
		}

		/// <summary>
		/// Sets the Identifier
		/// </summary>
		/// <param name="value">Value.</param>
		public void setIdentifier (string value)
		{
			_identifier = value;
		}

		/// <summary>
		/// Gets the name this entity will use when binding.
		/// </summary>
		/// <returns>The binding name.</returns>
		public string getBindingName ()
		{
			// The binding name is computed once and cached. Changing the identifier or name
			// afterwards does not change it. A non-empty identifier wins and gets a '*' prefix, so
			// identifier "pump7" binds as "*pump7"; otherwise the plain name is used.
			if (_bindingName == null) {
				if (StringUtilities.isNonEmpty (getIdentifier())) {
					_bindingName = '*' + getIdentifier ();
				} else {
					_bindingName = getName ();
				}
			}

			return _bindingName;
		}

		/// <summary>
		/// Gets the client used to access QuaraRex
		/// </summary>
		/// <returns>The client.</returns>
		public ConnectedThingClient getClient ()
		{
			return _client;
		}

		/// <summary>
		/// Sets the client to be bound to the VirtuaThing
		/// </summary>
		/// <param name="client">Client.</param>
		public void setClient (ConnectedThingClient client)
		{
			_client = client;
		}

		#endregion

		#region Bound state
		/// <summary>
		/// Gets whether the virtual thing is bound to a ConnectedThingClient
		/// </summary>
		/// <returns>true if this instance is bound otherwise, false.</returns>
		public bool isBound ()
		{
			return _isBound;
		}

		/// <summary>
		/// Sets whether the virtual thing is bound to a ConnectedThingClient
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void setBound (bool value)
		{
			// The flag is set before the hook runs, so afterBinding and afterUnbinding already see
			// the new state.
			_isBound = value;
			if (_isBound) {
				afterBinding ();
			} else {
				afterUnbinding ();
			}
		}

		/// <summary>
		/// Gets whether the Thing is Enabled.  The VirtualThing should not
		/// allow a ConnectedThingClient to invoke services on the thing if not enabled.
		/// An unbound thing that is not enabled may not become enabled.
		/// </summary>
		/// <returns>true if this instance is enabled; otherwise, false.</returns>
		public bool isEnabled ()
		{
			return _isEnabled;
		}

		/// <summary>
		/// Sets whether the Thing is Enabled.  The VirtualThing should not
		/// allow a ConnectedThingClient to invoke services on the thing if not enabled.
		/// an unbound Thing that is not enabled may not become enabled.
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void setEnabled (bool value)
		{

			// The flag is set before binding is attempted. Any exception from bindThing is
			// swallowed, including the one raised when there is no client, so afterEnable still
			// runs.
			_isEnabled = value;
			if (_isEnabled) {
				try {
					this.getClient().bindThing(this);
				} catch(Exception) {}

				afterEnable ();
			} else {
				afterDisable ();
			}
		}

		#endregion

		#region Subscriptions
		/// <summary>
		/// Gets the property subscriptions.
		/// </summary>
		/// <returns>The property subscriptions.</returns>
		public PropertySubscriptionCollection getPropertySubscriptions ()
		{
			return _subscribedProperties;
		}

		/// <summary>
		/// Gets the event subscriptions.
		/// </summary>
		/// <returns>The event subscriptions.</returns>
		public EventSubscriptionCollection getEventSubscriptions ()
		{
			return _subscribedEvents;
		}

		#endregion

		#region Pending Properties & Events
		/// <summary>
		/// Gets the pending updates.  This is a drainable collection and 
		/// will always be empty unless no property change would be 
		/// pushed based on subscription.
		/// </summary>
		/// <returns>The pending property updates.</returns>
		public PendingPropertyUpdatesByProperty getPendingPropertyUpdates ()
		{
			return _pendingUpdates;
		}

		/// <summary>
		/// Gets the pending events.
		/// </summary>
		/// <returns>The pending events.</returns>
		public PendingEvents getPendingEvents ()
		{
			return _pendingEvents;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets all the properties.
		/// </summary>
		/// <returns>The properties.</returns>
		public PropertyCollection getProperties ()
		{
			return _properties;
		}

		/// <summary>
		/// Gets the named property, or null if no property value has
		/// been set for the property.
		/// </summary>
		/// <returns>The property.</returns>
		/// <param name="name">Name.</param>
		public Property getProperty (String name)
		{
			Property prop = null;

			if (_properties.ContainsKey (name)) {
				prop = _properties [name];
			}

			return prop;
		}

		/// <summary>
		/// Gets the current property value.
		/// </summary>
		/// <returns>The current property value.</returns>
		/// <param name="name">Name.</param>
		public IPrimitiveType getCurrentPropertyValue (string name)
		{
			// Throws NullReferenceException for a name with no property, because getProperty
			// returns null.
			return (getProperty (name).getValue ());
		}

		/// <summary>
		/// Returns false if the property will not push on change.  true if the property is forced to
		/// value change, change and time, or change on threshold.
		/// </summary>
		/// <returns><c>true</c>, if property folded was ased, <c>false</c> otherwise.</returns>
		/// <param name="property">Property.</param>
		public bool isFolded(Property property) {
			// A property without the isFolded aspect counts as folded.
			return property.getPropertyDefinition().getAspects().getBooleanAspect(Aspects.ASPECT_ISFOLDED, true);
		}

		/// <summary>
		/// Sets the property ITP.
		/// </summary>
		/// <returns>The property ITP.</returns>
		/// <param name="name">Name.</param>
		/// <param name="value">Value.</param>
		/// <param name="forceChange">If set to <c>true</c> force change.</param>
		public void setPropertyVTQ (String name, VTQ value, bool forceChange)
		{
			Property prop = getProperty (name);

			if (prop != null) {
				// The old value must be captured before setVTQ, because every comparison below
				// needs it.
				IPrimitiveType previousValue = prop.getValue();
				prop.setVTQ (value);

				//make sure we are subscribed
				if (_subscribedProperties.hasSubscription (name)) {
					PropertySubscription subscribedProperty = getPropertySubscriptions ().getSubscription (name);
					bool changed = false;

					DataChangeType chgType = subscribedProperty.getDataChangeType ();
					if (chgType == DataChangeType.ALWAYS) {
						//always make sure it gets pushed every time
						changed = true;
					} else if (chgType == DataChangeType.NEVER) {
						//never means never
						//don't need anything here since we wouldn't have had a subscription if NEVER
						changed = false;
					} else if (chgType == DataChangeType.ON) {
						//boolean and infotable only
						changed = BaseTypes.isTrue (value.getValue ());
					} else if (chgType == DataChangeType.OFF) {
						//boolean and infotable only
						changed = !BaseTypes.isTrue (value.getValue ());
					} else if (chgType == DataChangeType.VALUE) {
						BaseTypes bt = prop.getPropertyDefinition ().getBaseType ();
						//any value is a change
						if (bt == BaseTypes.BOOLEAN) {
							// These casts assume the old and new values both match the property's
							// base type. Callers convert through BaseTypes.ConvertToPrimitive
							// first; a mismatched VTQ passed in directly throws
							// InvalidCastException here.
							changed = ((BooleanPrimitive) previousValue).CompareTo (((BooleanPrimitive)
							value.getValue ()).getTypedValue ()) != 0;
						} else if (bt == BaseTypes.BLOB) {
							changed = ((BlobPrimitive) previousValue).CompareTo (((BlobPrimitive) value.getValue()).getTypedValue()) != 0;
						} else if (bt == BaseTypes.DATETIME) {
							changed = ((DatetimePrimitive) previousValue).CompareTo (((DatetimePrimitive)
							value.getValue ()).getTypedValue ()) != 0;
						} else if (bt == BaseTypes.IMAGE) {
							changed = ((ImagePrimitive) previousValue).CompareTo (((ImagePrimitive)
							value.getValue ()).getTypedValue ()) != 0;
						} else if (bt == BaseTypes.INFOTABLE) {
							changed = ((InfoTablePrimitive) previousValue).CompareTo (((InfoTablePrimitive)
							value.getValue ()).getTypedValue ()) != 0;
						} else if (bt == BaseTypes.INTEGER) {
							int pv = ((IntegerPrimitive) previousValue).getTypedValue ();
							int v = ((IntegerPrimitive) value.getValue ()).getTypedValue ();
							if (!pv.Equals (v)) {
								int delta = Math.Abs (v - pv);
								int threshold = Convert.ToInt32 (subscribedProperty.getDataChangeThreshold ());

								// The test is strict, so a change equal to the threshold is not
								// pushed. With pv 10, v 15 and threshold 5, delta is 5 and nothing
								// is queued; with v 16 it is queued. Equal values never reach this
								// test.
								changed = (delta > threshold);
							}
							//double check we don't change when pv and v are equal.
						} else if (bt == BaseTypes.JSON) {
							changed = ((JSONPrimitive) previousValue).CompareTo (((JSONPrimitive)
							value.getValue ()).getTypedValue ()) != 0;
						} else if (bt == BaseTypes.LOCATION) {
							changed = ((LocationPrimitive) previousValue).CompareTo (((LocationPrimitive)
							value.getValue ()).getTypedValue ()) != 0;
						} else if (bt == BaseTypes.NUMBER) {
							double pv = ((NumberPrimitive) previousValue).getTypedValue ();
							double v = ((NumberPrimitive) value.getValue ()).getTypedValue ();
							double dt;
							
							// Double.Equals treats two NaN values as equal, so NaN followed by NaN
							// is not a change. NaN against a number always counts as a change,
							// because delta would be NaN and NaN > dt is false for every
							// threshold.
							if (!pv.Equals (v)) {
                                if (Double.IsNaN(pv) || Double.IsNaN(v))
                                {
                                    changed = true;
                                }
                                else
                                {
                                    
									double delta =  Math.Abs (v - pv);
									dt = Convert.ToDouble (subscribedProperty.getDataChangeThreshold ());
									// Strictly greater than the threshold. With pv 1.0, v 1.5 and
									// threshold 0.5 the value is not queued; with a threshold of
									// 0, any difference is queued.
									changed = (delta > dt);
								}
                                

							}
						} else if (bt == BaseTypes.PASSWORD) {
							changed = ((PasswordPrimitive) previousValue).CompareTo (((PasswordPrimitive)
							value.getValue ()).getTypedValue ()) != 0;
						} else if (bt == BaseTypes.QUERY) {
							changed = ((JSONPrimitive) previousValue).CompareTo (((JSONPrimitive) value.getValue ()).getTypedValue ()) != 0;
						} else if (bt == BaseTypes.XML) {
							changed = ((XMLPrimitive) previousValue).CompareTo (((XMLPrimitive)
							value.getValue ()).getTypedValue ()) != 0;
						} else {
							// Every base type not listed above falls back to a string comparison,
							// so its values must be StringPrimitive.
							changed = ((StringPrimitive) previousValue).CompareTo (((StringPrimitive) value.getValue ()).getTypedValue ()) != 0;
						}
					}

					// forceChange only pushes properties that have a subscription; unsubscribed
					// properties just keep the new local value. FOLD replaces any pending value
					// for the property, while STORE_AND_FORWARD queues every update. Any other
					// storage type queues nothing.
					if ((changed) || forceChange) {
						if (getMessageStoreConfiguration().StorageType == MessageStoreConfiguration.StoreType.FOLD) {
							LoggerFactory.Log(LOG, TraceEventType.Verbose,
									"overwriting Property value in PendingPropertyUpdate collection [name: " + name + ", value: " + value.ToString () + "]");
							// PropertyValue is built from prop after setVTQ, so it carries the new
							// value, time and quality.
							getPendingPropertyUpdates().setPropertyUpdate (new PropertyValue (prop));
						} else if (getMessageStoreConfiguration().StorageType == MessageStoreConfiguration.StoreType.STORE_AND_FORWARD) {
							LoggerFactory.Log(LOG, TraceEventType.Verbose,
									"queueing Property value in PendingPropertyUpdate collection [name: " + name + ", value: " + value.ToString () + "]");
							getPendingPropertyUpdates().queuePropertyUpdate (new PropertyValue (prop));
						}
					}
				}
			} else {
				// An unknown name raises a plain Exception here, while the wrappers raise
				// InvalidRequestException with STATUS_NOT_FOUND.
				throw new Exception ("Invalid Property: [" + name + "]");
			}
		}


		/// <summary>
		/// Sets the property value.
		/// </summary>
		/// <returns>The property value.</returns>
		/// <param name="name">Name.</param>
		/// <param name="value">Value in the base type of the property</param>
		public void setPropertyValue (String name, IPrimitiveType value)
		{
			// A null value is ignored without checking that the property exists.
			if (value != null) {
				Property prop = getProperty (name);
				if (prop != null) {
					// Converting to the property's base type first keeps the casts in
					// setPropertyVTQ valid.
					setPropertyVTQ (name, new VTQ (BaseTypes.ConvertToPrimitive (value,
					prop.getPropertyDefinition ().getBaseType ())), false);
				} else {
					throw new InvalidRequestException ("Invalid Property: [" + name + "]",
						StatusCode.STATUS_NOT_FOUND);
				}
			}
		}

		/// <summary>
		/// Sets the property.
		/// </summary>
		/// <returns>The property.</returns>
		/// <param name="name">Name.</param>
		/// <param name="value">Value.</param>
		public void setProperty (String name, Object value)
		{
			if (value != null) {
				Property prop = getProperty (name);
				if (prop != null) {
					setPropertyVTQ (name, new VTQ (BaseTypes.ConvertToPrimitive (value,
					prop.getPropertyDefinition ().getBaseType ())), false);
				} else {
					throw new InvalidRequestException ("Invalid Property: [" + name + "]",
						StatusCode.STATUS_NOT_FOUND);
				}
			}
		}

		/// <summary>
		/// Forces every property to be pushed with its current value.
		/// </summary>
		public void syncProperties ()
		{
			// A failing property is logged and the loop continues. Properties whose value is null
			// are skipped, because forceProperty ignores null.
			foreach (Property p in getProperties().Values) {
				try {
					forceProperty (p.getPropertyDefinition ().getName (), p.getValue ());
				} catch(Exception e) {
					LoggerFactory.Log (LOG, TraceEventType.Error,
					                  "Unable To Sync Property [" + p.getPropertyDefinition ().getName () + "] : " + e.Message);
				}
			}
		}

		/// <summary>
		/// Forces the property.  This will set the value and cause it to push based
		/// on the type rather than requiring an update when changed.
		/// </summary>
		/// <returns>The property.</returns>
		/// <param name="name">Name.</param>
		/// <param name="value">Value.</param>
		public void forceProperty (String name, Object value)
		{
			if (value != null) {
				Property prop = getProperty (name);
				if (prop != null) {
					setPropertyVTQ (name, new VTQ (BaseTypes.ConvertToPrimitive (value,
					prop.getPropertyDefinition ().getBaseType ())), true);
				} else {
					throw new InvalidRequestException ("Invalid Property: [" + name + "]",
						StatusCode.STATUS_NOT_FOUND);
				}
			}
		}
		#endregion properties

		#region Event management

		/// <summary>
		/// Queues an event to be sent to QuaraRex
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="time">Time.</param>
		/// <param name="values">Values.</param>
		public void queueEvent (String name, DateTime time, ValueCollection values)
		{
			// Events whose name has no subscription are dropped without notice.
			if (getEventSubscriptions ().isSubscribed (name)) {
				_pendingEvents.addEvent (new EventOccurrence (name, time, values));
			}
		}

		/// <summary>
		/// Queues an event to be sent to QuaraRex
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="propertyName">Property name.</param>
		/// <param name="time">Time.</param>
		/// <param name="values">Values.</param>
		public void queueEvent (String name, String propertyName, DateTime time,
		                       ValueCollection values)
		{
			if (getEventSubscriptions ().isSubscribed (name)) {
				// propertyName is accepted but not used; this behaves like the other overload.
				_pendingEvents.addEvent (new EventOccurrence (name, time, values));
			}
		}

		#endregion

		#region Initialization and Metadata

		/// <summary>
		/// Initializes the VirtualThing
		/// </summary>
		public void initialize ()
		{
		}

		/// <summary>
		/// Shutdown the thing and clean up any resources
		/// </summary>
		public void shutdown ()
		{
		}

		/// <summary>
		/// Initializes the thing shape of the VirtualThing from
		/// Metadata attributes on the class
		/// </summary>
		public void initializeFromAnnotations ()
		{
			try {
				// The parsed shape replaces the current one, so definitions added earlier through
				// define* methods drop out of the shape, though their Property entries remain. Any
				// exception stops the remaining steps and is only logged, which can leave the
				// thing partly initialized.
				setThingShape(MetadataAnnotationParser.createInternalShape(this.GetType(), true));
				ReflectionProcessor sp;

				foreach (ServiceDefinition sd in getThingShape().getServiceDefinitions().Values) {
					sp = new ReflectionProcessor(this.GetType(), sd);
					_serviceProcessors.Add(sd.getName(), sp);
				}

				foreach(PropertyDefinition pd in getThingShape().getPropertyDefinitions().Values)
				{
					// Every annotated property gets a Property entry so it can be read, written
					// and synced.
					_properties.Add (pd.getName (), new Property (pd));
				}

			} catch (Exception e) {
				LoggerFactory.Log (LOG, TraceEventType.Error, "Unable to initialize thing from attributes", e);
			}
		}

		/// <summary>
		/// Gets the thing shape definition for this thing.  This is the Metadata for the
		/// entity.
		/// </summary>
		/// <returns>The thing shape.</returns>
		public ThingShapeDefinition getMetadata ()
		{
			return _thingShape;
		}

		/// <summary>
		/// Gets the thing shape.
		/// </summary>
		/// <returns>The thing shape.</returns>
		public ThingShapeDefinition getThingShape ()
		{
			return _thingShape;
		}

		/// <summary>
		/// Sets the thing shape.
		/// </summary>
		/// <param name="thingShape">Thing shape.</param>
		public void setThingShape (ThingShapeDefinition thingShape)
		{
			this._thingShape = thingShape;
		}

		/// <summary>
		/// Defines a property
		/// </summary>
		/// <returns>The property.</returns>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="baseType">Base type.</param>
		/// <param name="aspects">Aspects.</param>
		public void defineProperty (String name, String description, BaseTypes baseType, AspectCollection aspects)
		{
			PropertyDefinition pd = new PropertyDefinition (name, description, baseType);
			if (aspects != null) {
				pd.setAspects (aspects);
			}
			getThingShape().getPropertyDefinitions().Add (name, pd);


			// Same pairing of definition and Property entry as the other defineProperty overload.
			_properties.Add (name, new Property (pd));
		}

		/// <summary>
		/// Defines a service
		/// </summary>
		/// <returns>The service.</returns>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="parameterTypes">Parameter types.</param>
		/// <param name="resultType">Result type.</param>
		/// <param name="aspects">Aspects.</param>
		public void defineService (String name, String description, FieldDefinitionCollection parameterTypes,
		                          FieldDefinition resultType, AspectCollection aspects)
		{
			ServiceDefinition sd = new ServiceDefinition (name, description);
			sd.setParameters (parameterTypes);
			sd.setResultType (resultType);
			if (aspects != null) {
				sd.setAspects (aspects);
			}
			// No processor is created here, so calls reach processServiceRequest, which a subclass
			// must override.
			getThingShape().getServiceDefinitions().Add (name, sd);
		}

		/// <summary>
		/// Defines an event 
		/// </summary>
		/// <returns>The event.</returns>
		/// <param name="name">Name.</param>
		/// <param name="description">Description.</param>
		/// <param name="dataShape">Data shape.</param>
		/// <param name="aspects">Aspects.</param>
		public void defineEvent (String name, String description, String dataShape, AspectCollection aspects)
		{
			EventDefinition ed = new EventDefinition (name, description);
			ed.setDataShapeName (dataShape);
			if (aspects != null) {
				ed.setAspects (aspects);
			}

			getThingShape().getEventDefinitions().Add (name, ed);
		}

		/// <summary>
		/// Defines a <see cref="com.quararex.metadata.PropertyDefinition"/>
		/// </summary>
		/// <returns>The property.</returns>
		/// <param name="propertyDefinition">Property definition.</param>
		public void defineProperty (PropertyDefinition propertyDefinition)
		{
			getThingShape().getPropertyDefinitions().Add (propertyDefinition.getName (), propertyDefinition);

			//always curent property so it can be synced.
			_properties.Add (propertyDefinition.getName (), new Property (propertyDefinition));
		}

		/// <summary>
		/// Defines an <see cref="com.quararex.metadata.EventDefinition"/>
		/// </summary>
		/// <returns>The event.</returns>
		/// <param name="eventDefinition">Event definition.</param>
		public void defineEvent (EventDefinition eventDefinition)
		{
			getThingShape().getEventDefinitions().Add (eventDefinition.getName (), eventDefinition);
		}

		/// <summary>
		/// Defines a ServiceDefinition
		/// </summary>
		/// <returns>The service.</returns>
		/// <param name="serviceDefinition">Service definition.</param>
		public void defineService (ServiceDefinition serviceDefinition)
		{
			getThingShape().getServiceDefinitions().Add (serviceDefinition.getName (), serviceDefinition);
		}

		/// <summary>
		/// Defines a DataShapeDefinition
		/// </summary>
		/// <returns>The data shape definition.</returns>
		/// <param name="name">Name.</param>
		/// <param name="fields">Definition.</param>
		public void defineDataShapeDefinition (String name, FieldDefinitionCollection fields)
		{
			DataShapeDefinition dsd = new DataShapeDefinition (fields);
			_dataShapeDefinitions.Add (name, dsd);
		}

		#endregion

		#region QuaraRex interactions
		/// <summary>
		/// A synchronizeState Request was received from the QuaraRex server
		/// </summary>
		public void handleSynchronizeState ()
		{
			synchronizeState ();
		}
		/// <summary>
		/// Loads the current property subscriptions
		/// </summary>
		public void loadPropertySubscriptions ()
		{
			if (_isBound) {
				// The collection is replaced before the remote call. If invokeService throws, the
				// exception propagates and the thing is left with no property subscriptions.
				_subscribedProperties = new PropertySubscriptionCollection ();

				InfoTable getSubs = _client.invokeService (RelationshipTypes.QuararexEntityTypes.Things, getBindingName (),
				                                          "GetPropertySubscriptions", new ValueCollection (), 60000);

				foreach (ValueCollection subRow in getSubs.getRows()) {
					string propName = subRow.getStringValue ("edgeName");
					double pushThreshold = (double)subRow.getValue ("pushThreshold");
					string pushType = subRow.getStringValue ("pushType");

					try {
						_subscribedProperties.addSubscription (propName,
							new PropertySubscription (pushThreshold, pushType));
					} catch (ArgumentException ae) {
						LoggerFactory.Log(LOG,TraceEventType.Warning,
							String.Format ("Warning, property subscription already exists, overwriting previous definition.  {0}", ae.Message), ae);

						_subscribedProperties.removeSubscription (propName);
						_subscribedProperties.addSubscription (propName,
							new PropertySubscription (pushThreshold, pushType));
					}
				}
			}
		}

		/// <summary>
		/// Loads the current event subscriptions
		/// </summary>
		public void loadEventSubscriptions ()
		{
			if (_isBound) {
				// Unlike property subscriptions, a failure here is only logged. The new empty
				// collection stays in place, so queueEvent drops every event until a later load
				// succeeds.
				_subscribedEvents = new EventSubscriptionCollection ();
				try {
					InfoTable getSubs = _client.invokeService (RelationshipTypes.QuararexEntityTypes.Things, getBindingName (),
																  "GetEventSubscriptions", new ValueCollection (), 60000);

					// A null result is treated as having no subscriptions.
					if (getSubs != null) {
						foreach (ValueCollection subRow in getSubs.getRows()) {
							string eventName = subRow.getStringValue ("edgeName");
							_subscribedEvents.addSubscription (eventName);
						}
					}
				} catch(Exception e) {
					LoggerFactory.Log (LOG, TraceEventType.Warning, "Unable to get event subscriptions.  {0}", e.Message);
				}
			}
		}

		/// <summary>
		/// A property write request was received from the QuaraRex server
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="parameters">Parameters.</param>
		public void handlePropertyWrite (string propertyName, ValueCollection parameters)
		{
			if (!isEnabled ()) {
				throw new InvalidRequestException ("Thing [" + getName () + "] is not enabled",
				                                  StatusCode.STATUS_SERVICE_UNAVAILABLE);
			}

			// With "*", every parameter key is written in turn. An unknown key throws part way
			// through, after the earlier keys were already applied. Null values are skipped.
			if (propertyName.Equals ("*")) {
				Property prop;
				foreach (string pn in parameters.Keys) {
					prop = getProperty (pn);
					if (prop == null) {
						throw new InvalidRequestException ("Property [" + pn + "] Does Not Exist On Thing [" + getName () + "]", StatusCode.STATUS_NOT_FOUND);
					}

					IPrimitiveType value = parameters.get(pn);

					if (value != null) {
						// processPropertyWrite runs before the value is stored, so an override can
						// throw to reject the write.
						processPropertyWrite (prop.getPropertyDefinition (), value);
						setPropertyValue (pn, value);
					}
				}
			} else {
				Property prop = getProperty (propertyName);
				if (prop == null) {
					throw new InvalidRequestException ("Property [" + propertyName + "] Does Not Exist On Thing [" + getName () + "]", StatusCode.STATUS_NOT_FOUND);
				}

				IPrimitiveType value = parameters.get(propertyName);

				if (value != null) {
					processPropertyWrite (prop.getPropertyDefinition (), value);
					setPropertyValue (propertyName, value);
				}
			}
		}

		/// <summary>
		/// A property read request was received from the QuaraRex server
		/// </summary>
		/// <returns>The property read.</returns>
		/// <param name="propertyName">Property name.</param>
		public virtual InfoTable handlePropertyRead (string propertyName)
		{
			if (!isEnabled ()) {
				throw new InvalidRequestException ("Thing [" + getName () + "] is not enabled",
				                                  StatusCode.STATUS_SERVICE_UNAVAILABLE);
			}

			InfoTable results = new InfoTable ();
			ValueCollection values = new ValueCollection ();

			if (propertyName.Equals ("*")) {
				foreach(Property p in getProperties().Values) { 
					// processPropertyRead runs before the value is taken, so an override can
					// refresh the property first. The result is always one row with one field per
					// property returned.
					processPropertyRead (p.getPropertyDefinition ());
					results.addField (p.getPropertyDefinition ());
					values.Add (p.getPropertyDefinition ().getName (), p.getValue());
				}
			} else {
				Property prop = getProperty (propertyName);
				if (prop == null) {
					throw new InvalidRequestException ("Property [" + propertyName + "] Does Not Exist On Thing [" + getName () + "]", StatusCode.STATUS_NOT_FOUND);
				}

				processPropertyRead (prop.getPropertyDefinition ());
				results.addField (prop.getPropertyDefinition ());
				values.Add (prop.getPropertyDefinition().getName(), prop.getValue());
			}

			results.addRow (values);
			return results;
		}

		/// <summary>
		/// A service execution request was received from the QuaraRex server
		/// </summary>
		/// <returns>The service request.</returns>
		/// <param name="serviceName">Service name.</param>
		/// <param name="parameters">Parameters.</param>
		public virtual InfoTable handleServiceRequest (string serviceName, ValueCollection parameters)
		{
			if (!isEnabled ()) {
				throw new InvalidRequestException ("Thing [" + getName () + "] is not enabled",
				                                  StatusCode.STATUS_SERVICE_UNAVAILABLE);
			}

			// A service must be in the thing shape even when a processor exists. A reflection
			// processor is preferred; otherwise processServiceRequest is called, and its base
			// version always throws not found.
			ServiceDefinition sd = getThingShape ().getServiceDefinition (serviceName);
			if (sd == null) {
				throw new InvalidRequestException ("Service [" + serviceName + "] Does Not Exist On Thing [" + getName () + "]", StatusCode.STATUS_NOT_FOUND);
			}

			ReflectionProcessor sp = getServiceProcessor (serviceName);
			if (sp != null) {
				return sp.processService (this, parameters);
			}

			return processServiceRequest (sd, parameters);
		}

		/// <summary>
		/// Gets the service processors collection
		/// </summary>
		/// <returns>The service processors.</returns>
		public ServiceProcessorCollection getServiceProcessors ()
		{
			return _serviceProcessors;
		}

		/// <summary>
		/// Gets a specific service processor
		/// </summary>
		/// <returns>The service processor.</returns>
		/// <param name="serviceName">Service name.</param>
		public ReflectionProcessor getServiceProcessor (String serviceName)
		{
			ReflectionProcessor processor = null;

			if (_serviceProcessors != null && _serviceProcessors.ContainsKey (serviceName)) {
				processor = _serviceProcessors [serviceName];
			}

			return processor;
		}

		/// <summary>
		/// Processes a service execution request on the VirtualThing
		/// </summary>
		/// <returns>The service request.</returns>
		/// <param name="serviceDefinition">Service definition.</param>
		/// <param name="parameters">Parameters.</param>
		public virtual InfoTable processServiceRequest (ServiceDefinition serviceDefinition,
		                                               ValueCollection parameters)
		{
			throw new InvalidRequestException ("Service Handler For [" + serviceDefinition.getName () + "] Does Not Exist On Thing [" + getName () + "]", StatusCode.STATUS_NOT_FOUND);
		}


		/// <summary>
		/// Processes a Property value about to be set on the VirtualThing
		/// </summary>
		/// <returns>The property write.</returns>
		/// <param name="propertyDefinition">Property definition.</param>
		/// <param name="value">Value.</param>
		public virtual void processPropertyWrite (PropertyDefinition propertyDefinition, IPrimitiveType value)
		{
		}

		/// <summary>
		/// Processes a Property value about to be read on the VirtualThing
		/// </summary>
		/// <param name="propertyDefinition">Property definition.</param>
		public virtual void processPropertyRead (PropertyDefinition propertyDefinition)
		{
		}

		/// <summary>
		/// Updates the subscribed properties.  Property updates are in a collection
		/// so it behaves as if buffered and can be stored and forwared.
		/// </summary>
		/// <param name="timeout">Timeout.</param>
		public void updateSubscribedProperties (int timeout)
		{
			if (getPendingPropertyUpdates().Count > 0) {
				ValueCollection serviceParameters = new ValueCollection ();
				// The pending updates are drained before the remote call, so writes made during
				// the call go into the live collection. If the call fails, the drained copy is
				// handed back through replacePropertyUpdates and the exception is rethrown, so a
				// later call can retry.
				PendingPropertyUpdatesByProperty pendingUpdatesCopy = getPendingPropertyUpdates ().drainPendingPropertyUpdates ();

				try {
					serviceParameters.Add ("values",
						new InfoTablePrimitive (pendingUpdatesCopy.toInfoTable ()));
					// The JSON dump is built only when verbose tracing is on.
					if (LOG.Switch.ShouldTrace(TraceEventType.Verbose)) {
						string buffer = serviceParameters.toJSON().ToString(Newtonsoft.Json.Formatting.None);
						LoggerFactory.Log (LOG, TraceEventType.Verbose, 
							"PUSHING PROPERTIES = {0}", buffer);
					}
					getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things,
						getBindingName(), "UpdateSubscribedPropertyValues",
						serviceParameters, timeout);
				} catch (Exception t) {
					LoggerFactory.Log (LOG, TraceEventType.Error,
						"Error unable to invoke UpdateSubscribedPropertyValues For ThingName: " + getName (), t);
					getPendingPropertyUpdates ().replacePropertyUpdates (pendingUpdatesCopy);
					throw;
				}
			}
		}

		/// <summary>
		/// Updates the subscribed events.  Events are in a store and forward model designed to protect the upload
		/// path for lost connectivity.
		/// </summary>
		/// <param name="timeout">Timeout.</param>
		public void updateSubscribedEvents (int timeout)
		{ 
			if (getPendingEvents().Count > 0) {
				ValueCollection serviceParameters = new ValueCollection ();
				// Same drain, send and hand-back pattern as property updates. On failure the
				// drained events are returned to the pending collection and the exception
				// propagates to the caller.
				PendingEvents pendingEventsCopy = getPendingEvents ().drainPendingEvents ();
				try {
					serviceParameters.Add ("values",
						new InfoTablePrimitive (pendingEventsCopy.toInfoTable ()));

					getClient ().invokeService (RelationshipTypes.QuararexEntityTypes.Things,
						getBindingName (), "ProcessRemoteEvents",
						serviceParameters, timeout);
				} catch (Exception t) {
					LoggerFactory.Log (LOG, TraceEventType.Error,
						"Error unable To Update Subscribed Events For ThingName: " + getName (), t);
					
					getPendingEvents ().replaceEvents (pendingEventsCopy);
					throw;
				}
			}
		}
		#endregion

		#region Serialization methods

		/// <summary>
		/// Deserializes JSON into a VirtualThing
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="jsonObject">Json object.</param>
		public static VirtualThing fromJSON (JObject jsonObject)
		{
			return new VirtualThing  ();
		}

		/// <summary>
		/// Serializes a VirtualThing to JSON
		/// </summary>
		/// <returns>The json.</returns>
		public JObject toJSON ()
		{
			return JSONUtilities.createJSON ();
		}
		#endregion

		/// <summary>
		/// Gets the data shape definitions.
		/// </summary>
		/// <returns>The data shape definitions.</returns>
		public DataShapeDefinitionCollection getDataShapeDefinitions ()
		{
			return _dataShapeDefinitions;
		}

		public DataShapeDefinition getDataShapeDefinition (String name)
		{
			DataShapeDefinition dsd = getDataShapeDefinitions () [name];
			// A data shape not defined locally is looked up through the client, which must be set.
			if (dsd == null) {
				dsd = getClient ().getDataShapeDefinition (name);
			}

			return dsd;
		}

		/// <summary>
		/// Gets the metadata for this Thing as an InfoTable as required by QuaraRex
		/// </summary>
		/// <returns>The metadata.</returns>
		public InfoTable createJSONMetadata ()
		{
			return MetadataUtilities.createJSONMetadata (this, this);
		}
	}
}
