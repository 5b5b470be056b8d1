/*
 * Manages a set of virtual things, keyed by binding name, on top of the base client's connection.
 * Binding a thing registers its properties and services with TwApiWrapper, asks the wrapper to
 * bind it, and then sets the thing's own bound flag, which later bind and unbind calls check.
 * Because the client registers itself as the request handler, property reads, property writes and
 * service calls from the platform are looked up by entity name here and passed to the matching
 * thing. Exceptions become status codes. The constructor subscribes to the wrapper's connection
 * events, and data shape definitions are stored by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.common.interfaces;
using com.quararex.common.logging;
using com.quararex.communications.client.things;
using com.quararex.metadata;
using com.quararex.metadata.collections;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
 

namespace com.quararex.communications.client
{
	/// <summary>
	/// The ConnectedThingClient class adds support for containing Virtual Things.
	/// QuaraRex allows you to bind multiple Things to a single TwApi interface. These
	/// Things can be managed with this class.
	/// 
	/// NOTE: Bound things are kept track of by name. Although not required, it is important that
	/// each Thing added via a bindThing() or bindThings() call be unique. If a 
	/// Thing is added to the collection that has the same name of another Thing in the collection,
	/// the old Thing is kept in the collection.
	/// 
	/// Refer to the ThingParameters class for more configuration for the Thing
	/// such as the security parameters for your application as well as offline message queuing support.
	/// </summary>
	public class ConnectedThingClient : BaseClient, IRequestHandler, IDataShapeDefinitionProvider
	{

		/// <summary>
		/// The logger
		/// </summary>
		private static readonly System.Diagnostics.TraceSource LOG = com.quararex.common.logging.LoggerFactory.getLogger(typeof(ConnectedThingClient));

		/// <summary>
		/// Binding name to thing. If a name is added twice, the first thing stays, because the add
		/// paths check ContainsKey before adding. getThing, and so all request routing, reads from
		/// this collection.
		/// </summary>
		protected VirtualThingCollection _virtualThings = new VirtualThingCollection();

		protected VirtualThingCollection _virtualThingsByIdentifier = new VirtualThingCollection();

	    /// <summary>
	    /// Filled only by defineDataShapeDefinition and read through getDataShapeDefinitions and
	    /// getDataShapeDefinition.
	    /// </summary>
	    protected DataShapeDefinitionCollection _dataShapeDefinitions = new DataShapeDefinitionCollection();

        ///---------------------------------------------
        /// @fn	public ConnectedThingClient(ClientConfigurator config)
        ///
        /// @brief	Initializes the ConnectThingClient object with a ClientConfigurator object reference.
        ///
        /// @ingroup GRP_CSDK_CONNECTEDTHINGCLIENT
        ///
        /// @param	config	The client configuration to use.
        ///-------------------------------------------------
        public ConnectedThingClient(ClientConfigurator config) : base(config)
		{
			// These handlers must be attached before bindThing runs below, so that events raised
			// while the gateway thing binds reach this instance.
			TwApiWrapper.Connected += OnConnected;
			TwApiWrapper.Closed += OnDisconnected;
			TwApiWrapper.Authenticated += OnAuthenticated;
			TwApiWrapper.Bound += OnBound;

            // Auto-create the sdk gateway thing, only if the name is
		    // provided AND the client is an SDK type
            if (hasGateway() && _config.getType().Equals(ClientConfigurator.ClientTypes.SDK))
            {
                // A new configurator's type defaults to SDK, so the gateway thing is created
                // whenever hasGateway() is true, unless the type was changed. bindThing both
                // registers it and binds it.
                SDKGatewayThing gatewayThing = new SDKGatewayThing(getGatewayName(), this);
                bindThing(gatewayThing);
            }

            // After this call, the IRequestHandler methods below receive the platform's property
            // and service requests.
            TwApiWrapper.RegisterRequestHandler(this);
		}

		/// <summary>
		/// Runs only at garbage collection, so the wrapper keeps references to these handlers until
		/// then.
		/// </summary>
		~ConnectedThingClient()
		{
			TwApiWrapper.Connected -= OnConnected;
			TwApiWrapper.Closed -= OnDisconnected;
			TwApiWrapper.Authenticated -= OnAuthenticated;
		}

		protected virtual void OnConnected (object sender, EventArgs eventArgs)
		{
			LoggerFactory.Log (LOG, System.Diagnostics.TraceEventType.Information, "Websocket connected");
		}

		protected virtual void OnBound (object sender, EventArgs eventArgs)
		{
			// A direct cast, so event args of any other type throw InvalidCastException here.
			BindEventArgs bindEvent = (BindEventArgs)eventArgs;
			LoggerFactory.Log (LOG, System.Diagnostics.TraceEventType.Information, "Thing Bound");


			// Only a bind event with no entity name, with isBinding true, raised while not
			// connected, changes state: it marks every stored thing as bound. Any other bind event
			// is only logged.
			if (bindEvent.entityName == null)
			{
				if (bindEvent.isBinding == true)
				{
					if (!isConnected())
					{
						foreach (VirtualThing t in _virtualThings.Values)
						{
							t.setBound (true);
						}
					}
				}
			}
		}

		protected virtual void OnDisconnected (object sender, EventArgs eventArgs)
		{
            LoggerFactory.Log (LOG, System.Diagnostics.TraceEventType.Information, "Websocket disconnected");
        }

		protected virtual void OnAuthenticated (object sender, EventArgs eventArgs)
		{
			LoggerFactory.Log (LOG, System.Diagnostics.TraceEventType.Information, "Websocket connected and authenticated");
		}

		public override void shutdown ()
		{
			// Things are unbound only while connected. A failure is logged and swallowed so that
			// base.shutdown still runs.
			try
			{
				if (isConnected())
				{
					unbindAllThings();
				}
			}
			catch (Exception e)
			{
				LoggerFactory.Log (LOG, System.Diagnostics.TraceEventType.Warning, "Error Unbinding all Things during shutdown.", e);
			}

			base.shutdown ();
		}

	    public DataShapeDefinitionCollection getDataShapeDefinitions()
	    {
	        return _dataShapeDefinitions;
	    }

        public DataShapeDefinition getDataShapeDefinition(string name)
        {
            return getDataShapeDefinitions()[name];
        }

		public VirtualThingCollection getThings ()
		{
			return _virtualThings;
		}

		/// <summary>
		/// Returns null for an unknown name instead of throwing, and every request handler and bind
		/// path relies on that null check.
		/// </summary>
		public VirtualThing getThing (string boundName)
		{
            VirtualThing thing = null;

            if(_virtualThings.ContainsKey(boundName))
            {
                thing = _virtualThings[boundName];
            }

			return thing;
		}

		/// <summary>
		/// A null thing is ignored. If the name is already taken, the stored thing is kept, but the
		/// passed thing's properties and services are still registered. bind(name) then acts on the
		/// stored thing, and does nothing if that thing is already bound.
		/// </summary>
		public void bindThing (VirtualThing thing)
		{
			if (thing == null)
			{
				return;
			}

			string name = thing.getBindingName ();

			if (_virtualThings.ContainsKey (name) == false)
			{
			    _virtualThings.Add (name, thing);
			}

		    TwApiWrapper.RegisterProperties(thing, this, getClientConfigurator().ThrowOnOfflineMesssageSave);
            TwApiWrapper.RegisterServices(thing, this, getClientConfigurator().ThrowOnOfflineMesssageSave);

		    bind(name);
		}

		/// <summary>
		/// A null list is ignored, but a null element throws on getBindingName. Every name,
		/// including duplicates, goes to the wrapper in one bind(List) call after all
		/// registrations.
		/// </summary>
		public void bindThings (IList<VirtualThing> things)
		{
			if (things == null)
			{
				return;
			}

			List<string> thingNames = new List<string>();

			string name;
			foreach (VirtualThing thing in things)
			{
			    name = thing.getBindingName();
                if(_virtualThings.ContainsKey(name) == false)
                {
                    _virtualThings.Add(name, thing);
                }

                TwApiWrapper.RegisterProperties(thing, this, getClientConfigurator().ThrowOnOfflineMesssageSave);
                TwApiWrapper.RegisterServices(thing, this, getClientConfigurator().ThrowOnOfflineMesssageSave);
                thingNames.Add(name);
			}

			bind (thingNames);
		}

		/// <summary>
		/// Unbind runs before removal because unbind finds the thing through getThing. Removing
		/// first would skip the wrapper call and leave the thing flagged bound.
		/// </summary>
		public void unbindThing (VirtualThing thing)
		{
			if (thing == null)
			{
				return;
			}

			unbind (thing.getBindingName ());
		    _virtualThings.Remove(thing.getBindingName());
		}

		/// <summary>
		/// Does nothing while disconnected or when no things are stored. It sends every binding
		/// name, whether or not that thing is already bound.
		/// </summary>
		public void bindAllThings ()
		{
			if (isConnected () && _virtualThings != null && _virtualThings.Count > 0)
			{
				bind (_virtualThings.getBindingNames ());
			}
		}
		
		/// <summary>
		/// There is no connection check here. Only things flagged bound are sent to the wrapper.
		/// </summary>
		public void unbindAllThings ()
		{
			if (_virtualThings != null && _virtualThings.Count > 0)
			{
			    unbind(_virtualThings.getBindingNames());
			}
		}

	    public void defineDataShapeDefinition(string name, FieldDefinitionCollection fields)
	    {
	        DataShapeDefinition dataShape = new DataShapeDefinition(fields);
	        _dataShapeDefinitions.Add(name, dataShape);
	    }


        #region IRequestHandler Implementation

        /// <summary>
        /// Flow: an unknown entity gives STATUS_NOT_FOUND, and success gives STATUS_SUCCESS. A
        /// GenericHTTPException keeps its own status code, and any other exception gives
        /// STATUS_INTERNAL_ERROR. value stays null on every failure path.
        /// </summary>
        RESTAPIConstants.StatusCode IRequestHandler.handlePropertyRead(string entityName, string propertyName, out InfoTable value)
        {
            RESTAPIConstants.StatusCode status = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
			value = null;

			VirtualThing thing = getThing (entityName);

            if (thing == null)
            {
                LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "Property Read APIRequest received for ThingName [{0}], but Thing does not exist.", entityName);
                status = RESTAPIConstants.StatusCode.STATUS_NOT_FOUND;
            }
            else
            {
                try
                {
                    value = thing.handlePropertyRead(propertyName);
                    status = RESTAPIConstants.StatusCode.STATUS_SUCCESS;
                }
                catch (GenericHTTPException ex)
                {
                    LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "Error in VirtualThing processing of ReadProperty request from Platform. {0} EntityName: {1} PropertyName: {2}", ex.getWebStatusMessage(), entityName, propertyName);
                    status = ex.getStatusCode();
                }
                catch (Exception ex)
                {
                    LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "Error in VirtualThing processing of ReadProperty request from Platform. {0} EntityName: {1} PropertyName: {2}", ex.Message, entityName, propertyName);
                    status = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
                }
            }
            
            return status;
        }

        /// <summary>
        /// Only the first row of the incoming table is passed to the thing. A null table or one
        /// with no rows is answered with STATUS_BAD_REQUEST without touching the thing.
        /// </summary>
        RESTAPIConstants.StatusCode IRequestHandler.handlePropertyWrite(string entityName, string propertyName, InfoTable value)
        {
			RESTAPIConstants.StatusCode status;

			VirtualThing thing = getThing (entityName);

            if (thing == null)
            {
                LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "Property Write APIRequest received for ThingName [{0}], but Thing does not exist.", entityName);
                status = RESTAPIConstants.StatusCode.STATUS_NOT_FOUND;
            }
            else
            {
                try
                {
					if(value != null && value.getRowCount() > 0 )
					{
						ValueCollection valueCollection = value.getFirstRow();
                        thing.handlePropertyWrite(propertyName, valueCollection);
                        status = RESTAPIConstants.StatusCode.STATUS_SUCCESS;
                    }
					else
					{
						LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "handlePropertyWrite: A property write request was received from the server, but InfoTable value is either null or does not contain any rows. Aborting write request.");
						status = RESTAPIConstants.StatusCode.STATUS_BAD_REQUEST;
					}
				}
                catch (GenericHTTPException ex)
                {
                    LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "Error in VirtualThing processing of WriteProperty request from Platform. {0} EntityName: {1} PropertyName: {2}", ex.getWebStatusMessage(), entityName, propertyName);
                    status = ex.getStatusCode();
                }
                catch (Exception ex)
                {
                    LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "Error in VirtualThing processing of WriteProperty request from Platform. {0} EntityName: {1} PropertyName: {2}", ex.Message, entityName, propertyName);
                    status = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
                }

            }

            return status;
        }

        /// <summary>
        /// status starts as success, so the three reserved service names below succeed unless they
        /// throw. Any other name is passed to the thing's own service handler.
        /// </summary>
        RESTAPIConstants.StatusCode IRequestHandler.handleServiceRequest(string entityName, string serviceName, InfoTable parms, out InfoTable result)
        {
			RESTAPIConstants.StatusCode status = RESTAPIConstants.StatusCode.STATUS_SUCCESS;
			result = null;

			VirtualThing thing = getThing (entityName);

            if (thing == null)
            {
                LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "Error InvokeService APIRequest received for ThingName [{0}], but Thing does not exist.", entityName);
                status = RESTAPIConstants.StatusCode.STATUS_NOT_FOUND;
            }
            else
            {
                try
                {
                    // A null serviceName throws NullReferenceException here, which the general
                    // catch turns into STATUS_INTERNAL_ERROR.
                    if (serviceName.Equals("GetMetadata")) 
                    {
						result = thing.createJSONMetadata ();
					} 
                    else if (serviceName.Equals ("NotifyPropertyUpdate")) 
                    {
						// Subscriptions are reloaded before the state is synchronized. This branch
						// leaves result null.
						thing.loadPropertySubscriptions ();
						thing.loadEventSubscriptions ();
						thing.handleSynchronizeState ();
					} 
                    else if (serviceName.Equals ("GetEdgeThings"))
                    {
						result = getEdgeThings ();
					}
                    else
                    {
						// Only the first parameter row reaches the service. With no rows, the
						// service gets null input.
						ValueCollection serviceInputData = null;

						if(parms != null && parms.getRowCount() > 0 )
						{
							serviceInputData = parms.getFirstRow();
						}

						result = thing.handleServiceRequest (serviceName, serviceInputData);
					}
                }
                catch (GenericHTTPException ex)
                {
                    LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "Error in VirtualThing processing of Service request from Platform. {0} EntityName: {1} ServiceName: {2}", ex.getWebStatusMessage(), entityName, serviceName);
                    status = ex.getStatusCode();
                }
                catch (Exception ex)
                {
                    LoggerFactory.Log(LOG, System.Diagnostics.TraceEventType.Error, "Error in VirtualThing processing of Service request from Platform. {0} EntityName: {1} ServiceName {2}", ex.Message, entityName, serviceName);
                    status = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
                }

            }

            return status;
        }

#endregion

        #region BINDING

        ///--------------------------------------------
        /// @fn	public void bind(string thingName)
        /// 
        /// @brief	Bind Virtual Things. 
        /// 
        /// @ingroup GRP_CSDK_CONNECTEDTHINGCLIENT_BINDING
		///
        /// @param	thingName	Name of the virtual things.
        ///----------------------------------------------
        public void bind(string thingName)
        {
			// Unknown or already bound things are skipped. The bound flag is set only after the
			// wrapper call returns without throwing.
			VirtualThing thing = getThing (thingName);
			if (thing == null || thing.isBound ())
				return;

			try 
            {
                TwApiWrapper.BindThing(thingName, 
                   this.getClientConfigurator().ThrowOnOfflineMesssageSave );
				thing.setBound (true);
			} 
            catch (TwApiException ex) 
            {
				// The wrapper's error code is kept and the failure is logged through LOG. Because
				// the exception is rethrown, the thing stays unbound.
				throw new TwApiException(ex.Code, "Error binding VirtualThing.", LOG, "twApi_BindThing returned {0}. ThingName: {1}", ex.Code, thingName);
			}
		}

        ///--------------------------------------------
        /// @fn	public void bind(HashSet<string> things)
        ///
        /// @brief	Bind a list of Virtual Things.
        ///
        /// @ingroup GRP_CSDK_CONNECTEDTHINGCLIENT_BINDING
        ///
        /// @param	things	List of the names of the Virtual Things to bind.
        ///---------------------------------------------
        public void bind(HashSet<string> things)
        {
            bind(things.ToList());
        }

        ///--------------------------------------------
        /// @fn	public void bind(List<string> things)
        ///
        /// @brief	Binds Virtual Things specified in the provided list.
        ///
        /// @ingroup GRP_CSDK_CONNECTEDTHINGCLIENT_BINDING
        ///
        /// @param	things	List of the names of the Virtual Things to bind.
        ///---------------------------------------------
        public void bind(List<string> things)
		{
			// All names go to the wrapper in one call, even unknown or already bound ones. Flags
			// are set afterwards, so if the call throws, no thing in the list is marked bound.
			try 
            {
                TwApiWrapper.BindThings(things, 
                  this.getClientConfigurator().ThrowOnOfflineMesssageSave );

				foreach (string thingName in things) 
                {
					VirtualThing thing = getThing (thingName);
					if (thing != null && !thing.isBound ()) 
					{
						thing.setBound (true);
					}
				}
			} 
            catch (TwApiException ex) 
            {
				throw new TwApiException(ex.Code, "Error binding VirtualThings.", LOG, "twApi_BindThings returned {0}.", ex.Code);
			}
		}

        ///--------------------------------------------
        /// @fn	public void unbind(string thing)
        ///
        /// @brief	Unbind a virtual thing.
        ///
        /// @ingroup GRP_CSDK_CONNECTEDTHINGCLIENT_UNBINDING
        ///
        /// @param	thing	The thing.
        ///---------------------------------------------
        public void unbind(string thing)
		{
			// Wraps the single name so that every unbind path goes through the list overload.
			List<string> _things = new List<string> ();
		    _things.Add(thing);
			unbind (_things);
		}

        ///--------------------------------------------
        /// @fn	public void unbind(HashSet<string> things)
        ///
        /// @brief	Unbind a list of virtual things.
        ///
        /// @ingroup GRP_CSDK_CONNECTEDTHINGCLIENT_UNBINDING
        ///
        /// @param	things	List of names of the things to unbind.
        ///---------------------------------------------
        public void unbind(HashSet<string> things)
        {
            unbind(things.ToList());
        }

        ///--------------------------------------------
        /// @fn	public void unbind(List<string> things)
        ///
        /// @brief	Unbind a list of virtual things.
        ///
        /// @ingroup GRP_CSDK_CONNECTEDTHINGCLIENT_UNBINDING
        ///
        /// @param	things	List of the names of the things to unbind.
        ///---------------------------------------------
        public void unbind(List<string> things)
		{
            // Each name is unbound with its own wrapper call, and only things that are both found
            // and bound are sent. If the wrapper throws, the loop stops: the failing thing and any
            // later ones keep their bound flag.
            foreach(string thingName in things)
            {
                VirtualThing thing = getThing(thingName);

                if(thing != null && thing.isBound())
                {
                    TwApiWrapper.UnbindThing(thingName, 
                        this.getClientConfigurator().ThrowOnOfflineMesssageSave);
                    
                    thing.setBound(false);
                }
            }
		}

        ///--------------------------------------------
        /// @fn	private InfoTable getEdgeThings()
        ///
        /// @brief	Gets a list of edge things.
        ///
        /// @ingroup GRP_CSDK_CONNECTEDTHINGCLIENT_BINDING
        ///
        /// @return	the edge things.
        ///---------------------------------------------
        private InfoTable getEdgeThings()
		{
			// Answers the GetEdgeThings service with a six-column table. Every stored thing gets
			// one row: its name, the localhost constant, port 0, empty path and proto, and
			// keepalive 0. With two stored things, the table has two rows that differ only in
			// name.
			InfoTable edgeThings = new InfoTable ();
			edgeThings.addField (new FieldDefinition ("name", BaseTypes.STRING));
			edgeThings.addField (new FieldDefinition ("host", BaseTypes.STRING));
			edgeThings.addField (new FieldDefinition ("port", BaseTypes.NUMBER));
			edgeThings.addField (new FieldDefinition ("path", BaseTypes.STRING));
			edgeThings.addField (new FieldDefinition ("proto", BaseTypes.STRING));
			edgeThings.addField (new FieldDefinition ("keepalive", BaseTypes.NUMBER));

            ValueCollection vc;
			foreach(string thingName in _virtualThings.getNames ())
			{
                vc = new ValueCollection();
                vc.Add("name", new StringPrimitive(thingName));
				vc.Add ("host", new StringPrimitive(RESTAPIConstants.LOCALHOST_STRING));
				vc.Add ("port", new NumberPrimitive(0d));
				vc.Add ("path", new StringPrimitive(""));
				vc.Add ("proto", new StringPrimitive(""));
				vc.Add ("keepalive", new NumberPrimitive(0d));
				edgeThings.addRow(vc);
			}

			return edgeThings;
		}

        #endregion
    }
}
