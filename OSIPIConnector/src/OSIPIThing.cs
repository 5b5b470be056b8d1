/*
 * Connects a PI Data Archive and an AF server to the Quararex platform as a remote file-transfer
 * thing. Construction does several things: it defines the data shapes and connects both servers.
 * It starts a thread that probes the AF host and clears the AF cache after a long outage. Unless
 * the scan rate is zero, it arms a timer that drains two data pipes: PI point snapshots become
 * property VTQs pushed on background threads, and AF attribute changes become
 * UpdatedAttributeValue events. Subscription services edit an OSIPIConfiguration table, save it
 * and rebuild the matching pipe. Other services browse and edit AF objects, write hierarchy JSON
 * files and read PI history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;

using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.EventFrame;
using OSIsoft.AF.PI;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;
using OSIsoft.AF.UnitsOfMeasure;
using OSIsoft.AF.Diagnostics;

using System.Threading;


using com.quararex.metadata.annotations;
using com.quararex.communications.client;
using com.quararex.communications.client.things.filetransfer;
using com.quararex.metadata;
using com.quararex.metadata.collections;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;

using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.common.logging;

using OSIPIConnector.OSIPIHierarchy;
using OSIPIConnector.OSIPIHierarchy.JSON.Model;
using System.IO;
using System.Net.Sockets;

namespace com.quararex.osipi
{
    #region Annotations
    // These class-level property definitions publish, as default infotables, the text values that
    // services accept. PIPointType names feed CreatePIPoint's piPointType. The AFSummaryTypes,
    // AFCalculationBasis and AFTimestampCalculation names are parsed by Enum.Parse in
    // GetSummaryValuesByPointName, so each spelling must equal an AF SDK enum member.
    // CalculationTypes lists the three strings GetDataByCalculationType compares against.
    // WatchListOfPoints is persistent and uses the OSIPI.PIPointsByCalculation shape, which is
    // also the input shape of GetDataByCalculationType. The UpdatedAttributeValue event uses the
    // OSIPI.AFAttributeUpdateEvent shape that CheckForElementAttributeUpdateEvents fills.
    [QuararexPropertyDefinition(name = "PIPointType", description = "Enumeration used in the OSI Soft AF SDK. This is represented as a property so users can pass the proper values into the services that require these values. PIPointType defines the types for pipoints that are allowed in the data archive. Available values are described as default values. ", baseType = "INFOTABLE", category = "Setting", aspects = new String[] { "isReadOnly:false", "dataShape:OSIPI.EnumDS", "defaultValue:{'dataShape': { 'fieldDefinitions': {'PIPointType': {'name': 'enumValue', 'description': 'PIPointType','baseType': 'STRING','ordinal': 0,'aspects': {}}}}, 'rows':[" +
                                                                                                                                             "{'enumValue':'Null'}, " +
                                                                                                                                             "{'enumValue':'Int16'}, " +
                                                                                                                                             "{'enumValue':'Int32'}, " +
                                                                                                                                             "{'enumValue':'Float16'}, " +
                                                                                                                                             "{'enumValue':'Float32'}, " +
                                                                                                                                             "{'enumValue':'Float64'}, " +
                                                                                                                                             "{'enumValue':'Digital'}, " +
                                                                                                                                             "{'enumValue':'Timestamp'}, " +
                                                                                                                                             "{'enumValue':'String'}, " +
                                                                                                                                             "{'enumValue':'Blob'}]}" })]

    [QuararexPropertyDefinition(name = "WatchListOfPoints", description = "This property is used by the OSIPI.HistoricalTagViewer mashup to only show a subset of PIPoints that a user wants to see. The addition and removal of points from this property all occur in this mashup. It currently provides a list of selected tags for all users of this mashup and does not filter by user specific selections. (This would be a nice enhancement to this mashup/list).  ", baseType="INFOTABLE", category="Setting", aspects = new String[] { "isReadOnly:false", "dataShape:OSIPI.PIPointsByCalculation", "isPersistent:true" })]


    [QuararexPropertyDefinition(name = "AFSummaryTypes", description = "Enumeration used in the OSI Soft AF SDK. This is represented as a property so users can pass the proper values into the services that require these values. AFSummaryTypes are flags to indicate which summary type calculation(s) should be performed. Available values are described as default values. ",
        baseType = "INFOTABLE", category = "Setting", aspects = new String[] { "isReadOnly:false", "dataShape:OSIPI.EnumDS", "defaultValue:{'dataShape': { 'fieldDefinitions': {'AFSummaryTypes': {'name': 'enumValue', 'description': 'AFSummaryTypes','baseType': 'STRING','ordinal': 0,'aspects': {}}}}, 'rows':[" +
                                                                                                                                                                       "{'enumValue':'None'}, " +
                                                                                                                                                                       "{'enumValue':'Total'}, " +
                                                                                                                                                                       "{'enumValue':'Average'}, " +
                                                                                                                                                                       "{'enumValue':'Minimum'}, " +
                                                                                                                                                                       "{'enumValue':'Maximum'}, " +
                                                                                                                                                                       "{'enumValue':'Range'}, " +
                                                                                                                                                                       "{'enumValue':'StdDev'}, " +
                                                                                                                                                                       "{'enumValue':'PopulationStdDev'}, " +
                                                                                                                                                                       "{'enumValue':'Count'}, " +
                                                                                                                                                                       "{'enumValue':'PercentGood'}, " +
                                                                                                                                                                       "{'enumValue':'All'}, " +
                                                                                                                                                                       "{'enumValue':'AllForNonNumeric'}]}" })]

    [QuararexPropertyDefinition(name = "AFCalculationBasis", description = "Enumeration used in the OSI Soft AF SDK. This is represented as a property so users can pass the proper values into the services that require these values. AFCalculationBasis defines the possible calculation options when performing summary calculations over time-series data. Available values are described as default values. ",
        baseType = "INFOTABLE", category = "Setting", aspects = new String[] { "isReadOnly:false", "dataShape:OSIPI.EnumDS", "defaultValue:{'dataShape': { 'fieldDefinitions': {'AFCalculationBasis': {'name': 'enumValue', 'description': 'AFCalculationBasis','baseType': 'STRING','ordinal': 0,'aspects': {}}}}, 'rows':[" +
                                                                                                                                                                           "{'enumValue':'TimeWeighted'}, " +
                                                                                                                                                                           "{'enumValue':'EventWeighted'}, " +
                                                                                                                                                                           "{'enumValue':'TimeWeightedContinuous'}, " +
                                                                                                                                                                           "{'enumValue':'TimeWeightedDiscrete'}, " +
                                                                                                                                                                           "{'enumValue':'EventWeightedExcludeMostRecentEvent'}, " +
                                                                                                                                                                           "{'enumValue':'EventWeightedExcludeEarliestEvent'}, " +
                                                                                                                                                                           "{'enumValue':'EventWeightedIncludeBothEnds'}]}" })]


    [QuararexPropertyDefinition(name = "AFTimestampCalculation", description = "Enumeration used in the OSI Soft AF SDK. This is represented as a property so users can pass the proper values into the services that require these values. AFTimestampCalculation defines the timestamp returned for a value when a summary calculation is done. Available values are described as default values.  ",
        baseType = "INFOTABLE", category = "Setting", aspects = new String[] { "isReadOnly:false", "dataShape:OSIPI.EnumDS", "defaultValue:{'dataShape': { 'fieldDefinitions': {'AFTimestampCalculation': {'name': 'enumValue', 'description': 'AFTimestampCalculation','baseType': 'STRING','ordinal': 0,'aspects': {}}}}, 'rows':[" +
                                                                                                                                                                               "{'enumValue':'Auto'}, " +
                                                                                                                                                                               "{'enumValue':'EarliestTime'}, " +
                                                                                                                                                                               "{'enumValue':'MostRecentTime'}]}" })]

    [QuararexPropertyDefinition(name = "CalculationTypes", description = "Enumeration used in the OSI Soft AF SDK. This is represented as a property so users can pass the proper values into the services that require these values. CalculationTypes define the possible calculations to be performed. PI has the ability to give raw data, interpolated data and plot data. Available values are described as default values. ",
        baseType = "INFOTABLE", category = "Setting", aspects = new String[] { "isReadOnly:false", "dataShape:OSIPI.EnumDS", "defaultValue:{'dataShape': { 'fieldDefinitions': {'CalculationTypes': {'name': 'enumValue', 'description': 'CalculationTypes','baseType': 'STRING','ordinal': 0,'aspects': {}}}}, 'rows':[" +
                                                                                                                                                                   "{'enumValue':'PlotValue'}, " +
                                                                                                                                                                   "{'enumValue':'RecordedValue'}, " +
                                                                                                                                                                   "{'enumValue':'InterpolationValue'}]}" })]

    [QuararexEventDefinition(name = "UpdatedAttributeValue", description = "A value that is subscriped to has just changed", dataShape = "OSIPI.AFAttributeUpdateEvent", category = "OSI Events", isInvocable = true, isPropertyEvent = false)]

    #endregion
    public class OSIPIThing : FileTransferVirtualThing
    {
        // One trace source is shared by every instance of this class. All error, warning and
        // information messages below go through LoggerFactory.Log with it.
        private static readonly TraceSource _logger = LoggerFactory.getLogger(typeof(OSIPIThing));
        // Name of the platform repository thing that GetAFTemplateHierarchy and
        // GetAFElementHierarchy pass to SendFile as the destination for the hierarchy JSON files.
        private const string HIERARCHY_FILES_REPOSITORY = "OSIPI.HierarchyFilesRepository";

        #region Constructor
        // Builds the thing through the base file-transfer constructor, then runs Init, which
        // connects to PI and AF and starts background work. When the constructor returns, the
        // monitor thread is already running, and with a nonzero scan rate the polling timer is
        // armed too.
        public OSIPIThing(string name, string description, ConnectedThingClient client, Dictionary<string, string> virtualDirectories) : base(name, description, client, virtualDirectories)
        {
            // Assigned before Init because the polling timer that Init enables can start push
            // threads at once, and those threads lock on this object. Being readonly, it can only
            // be set in a constructor.
            _updateLock = new object();

            Init();
        }

        // Same sequence as the other constructor, but it forwards an explicit identifier to the
        // base class.
        public OSIPIThing(string name, string description, string identifier, ConnectedThingClient client, Dictionary<string, string> virtualDirectories) : base(name, description, identifier, client, virtualDirectories)
        {
            _updateLock = new object();

            Init();
        }
        #endregion //Constructor

        #region Internals

        // The order of steps matters here. Annotations and data shapes come first, then the
        // servers are found and connected, then the monitor thread starts. After that, properties
        // are defined for configured PI points, the hierarchy file manager is built, and finally
        // the timer and both subscriptions are set up. Connection failures are only logged, so the
        // thing is still constructed while PI or AF is offline.
        private void Init()
        {
            //Let virtual things check their annotations for events, services, and properties
            initializeFromAnnotations();

            // Every InfoTable and property built later asks for an OSIPI data shape by name, so
            // the shapes must exist first. DefineMetadata rethrows its errors, which aborts
            // construction.
            DefineMetadata();

            // Get the OSIPIConfig from the thing
            _userName = _OSIConfig.Username;
            // The user name and password are copied once into fields. Later reconnect attempts by
            // TryConnectAFServer and TryConnectPIServer use these copies, not a fresh read of the
            // configuration.
            _password = _OSIConfig.Password;
            // The PI server object found by its configured name is kept in _piServer. Every PI
            // point lookup, snapshot read and point creation in this class goes through it.
            _piServer = PIServer.FindPIServer(_OSIConfig.PIServerName);

            // A new PISystems collection lists the AF servers known to the client. The configured
            // AF server name picks the PISystem used for element, event frame, UOM and database
            // access.
            PISystems piSystems = new PISystems();
            _piSystem = piSystems[_OSIConfig.AFServerName];


            // connect to PI and AF
            TryConnectOSIPI();

            monitorOSIPI = new Thread(MonitorOSIPIConnection);
            // The connection monitor runs on its own thread, which is a foreground thread by
            // default. It loops until Shutdown sets _shuttingDown.
            monitorOSIPI.Start();


            // Properties for the configured PI points are defined before the subscriptions. That
            // way CheckForPIPointUpdateEvents finds a property definition for every point the pipe
            // reports.
            AddItemsToPropertyCollection(_OSIConfig.OSIPIPointConfigTable);

            //Configure Subscription update and checking for PI.
            double AFAttributeScanRate;
            // The scan rate is stored as text and read as milliseconds. A value that does not
            // parse falls back to 10000 ms. For example, '2500' gives a poll every 2.5 s, 'abc'
            // gives every 10 s, and '0' disables polling below.
            if (!double.TryParse(_OSIConfig.AFAttributeScanRate, out AFAttributeScanRate))
                AFAttributeScanRate = 10000; // default value

            //Configure hierarchy files manager and virutal directory
            _hierarchyFilesVirtualDirectory = _OSIConfig.GetHierarchyFilesVirtualDirectory();
            // The file manager writes hierarchy JSON under the virtual directory's path (its
            // Value). The directory's name (its Key) is what SendFile uses later to find the same
            // files.
            _fileManager = new HierarchyFilesManager(_hierarchyFilesVirtualDirectory.Value);

            // A scan rate of exactly zero skips four things: the timer, both data pipes and the
            // extra virtual directories. Only the connection monitor and the on-demand services
            // then remain.
            if (AFAttributeScanRate != 0)
            {
                // System.Timers.Timer takes its interval in milliseconds and raises Elapsed on
                // thread-pool threads. A poll that runs longer than the interval can therefore
                // overlap the next one.
                _attributeUpdate = new System.Timers.Timer(AFAttributeScanRate);
                _attributeUpdate.Elapsed += new System.Timers.ElapsedEventHandler(_attributeUpdate_Elapsed);
                // The timer is enabled before the pipes exist. A tick that arrives this early
                // finds both pipe fields still null, and both check methods skip their work in
                // that case.
                _attributeUpdate.Enabled = true;

                ConfigureOSIElementSubscriptions();

                ConfigureOSIPIPointSubscriptions();

                ConfigureOSIPIVirtualDirectories();
            }
        }

        // Both connect attempts depend only on whether the PI server reports itself connected.
        // Each callee logs and swallows its own failure, so this method never throws.
        private void TryConnectOSIPI()
        {
            if (!_piServer.ConnectionInfo.IsConnected)
            {
                TryConnectAFServer();
                TryConnectPIServer();
            }
        }

        // With ConnectWithCreds set, it connects to the AF server using a NetworkCredential built
        // from the stored user name and password; otherwise it uses the process identity.
        // Exceptions are logged and swallowed, so callers cannot tell from here whether the
        // connection succeeded.
        private void TryConnectAFServer()
        {
            try
            {
                if (_OSIConfig.ConnectWithCreds)
                {
                    NetworkCredential credentials = new NetworkCredential(_userName, _password);
                    _piSystem.Connect(credentials);
                }
                else
                {
                    _piSystem.Connect();
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error while connecting to AF Server.", e);
            }
        }

        // Mirrors TryConnectAFServer for the PI Data Archive. With credentials it requests Windows
        // authentication using the stored user name and password. Any exception is logged and not
        // rethrown.
        private void TryConnectPIServer()
        {
            try
            {
                if (_OSIConfig.ConnectWithCreds)
                {
                    NetworkCredential credentials = new NetworkCredential(_userName, _password);

                    _piServer.Connect(credentials, PIAuthenticationMode.WindowsAuthentication);
                }
                else
                {
                    // default trusted connection
                    _piServer.Connect(true);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error while connecting to PI Server.", e);
            }
        }

        // Probes the AF host every monitorOsipiConnectionInterval ms. The first failed probe
        // records when the outage began. Later failures clear the AF cache once more than 25
        // minutes have passed since then. For example, with the five-minute sleep, probes fail at
        // minutes 0, 5, 10, 15, 20, 25 and 30. The clear happens around the fifth or sixth
        // failure, depending on how long each probe takes, and then again on every further failure
        // until a probe succeeds.
        public void MonitorOSIPIConnection()
        {
            while (!_shuttingDown)
            {
                // Reachability is judged by opening a TCP connection to the AF server host on
                // AFConnectionPort. The PI server is not probed by this loop.
                if (PingHost(_OSIConfig.AFServerName, AFConnectionPort))
                {
                    if (isOsipiDisconnected)
                    {
                        // A successful probe resets the outage flag, so the next failure starts a
                        // fresh 25-minute window.
                        isOsipiDisconnected = false;
                    }
                }
                else
                {
                    if (isOsipiDisconnected)
                    {
                        // The outage start is kept as a TimeSpan of DateTime.Now ticks, so the
                        // subtraction gives elapsed local wall-clock time.
                        TimeSpan currentTimespan = new TimeSpan(DateTime.Now.Ticks);
                        // TotalMinutes must exceed 25. If the outage began at 10:00, checks at
                        // 10:20 do nothing, while a check at 10:30 clears the cache.
                        if (currentTimespan.Subtract(disconnectionTimespan).TotalMinutes > 25)
                        {
                            LoggerFactory.Log(_logger, TraceEventType.Information, "Connection with AF server is lost for more than 25 mins, executing AFCache.Clear()");
                            // disconnectionTimespan is not reset here. As a result the cache is
                            // cleared again on every later failed probe of the same outage, until
                            // a probe succeeds.
                            AFCache.Clear();
                        }
                    }
                    else
                    {
                        // First failure of an outage: it sets the flag and records the start time,
                        // but does not clear anything yet.
                        isOsipiDisconnected = true;
                        disconnectionTimespan = new TimeSpan(DateTime.Now.Ticks);
                    }
                }

                // The sleep also means the loop can take up to one full interval to notice that
                // Shutdown has set _shuttingDown.
                Thread.Sleep(monitorOsipiConnectionInterval);
            }
        }

        // Returns true when a TCP connection to the host and port can be opened, and false on a
        // SocketException. It sends no data; it only proves that the port accepts connections.
        static bool PingHost(string hostUri, int portNumber)
        {
            try
            {
                // The TcpClient constructor connects synchronously, so reaching the return means
                // the connect succeeded. The using block closes the connection at once.
                using (var client = new TcpClient(hostUri, portNumber))
                    return true;
            }
            catch (SocketException)
            {
                // Only SocketException counts as unreachable. Other exceptions, such as the one
                // for a null host name, propagate to the caller.
                return false;
            }
        }

        /// <summary>
        /// For each row in the OSIElementAttributesConfigTable find the element by it's uniqueID in PI and add its attributes to the dataPipe. 
        /// </summary>
        private void ConfigureOSIElementSubscriptions()
        {
            // Any exception is logged and ends the loop. This includes a malformed uniqueId
            // rejected by new Guid. Rows after the failing one are not signed up, and the partly
            // filled new pipe stays in place.
            try
            {
                // The old pipe is disposed and replaced, so each call rebuilds the whole signup
                // set from the configuration table instead of adding to it. Events the old pipe
                // held but had not yet delivered are lost with it.
                if (null != _afDataPipe)
                    _afDataPipe.Dispose();
                _afDataPipe = null;
                _afDataPipe = new AFDataPipe();

                InfoTable elementsToSubscriveTo = _OSIConfig.OSIElementAttributeConfigTable;

                // getRows is cast to List<ValueCollection>. Each row must carry a uniqueId string
                // in GUID form, the column defined in the OSIPI.AFElementsForSubscription shape.
                foreach (ValueCollection row in (List<ValueCollection>)elementsToSubscriveTo.getRows())
                {
                    //get the properties from the OSI Config
                    Guid uniqueID = new Guid(row.getStringValue("uniqueId"));
                    // FindElement searches the whole PISystem by GUID, so the row's database
                    // column is not consulted. Elements that no longer exist are skipped silently.
                    AFElement element = AFElement.FindElement(_piSystem, uniqueID);
                    if (element == null)
                        continue;


                    // Every attribute of the element is signed up, not a chosen subset. An element
                    // with 20 attributes adds 20 signups.
                    _afDataPipe.AddSignups(element.Attributes);

                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in ConfigureOSIElementSubscriptions.", e);
            }
        }

        /// <summary>
        /// For each row in the OSIPiPointConfigTable find the pipoint by source and add it to the dataPipe.  
        /// </summary>
        private void ConfigureOSIPIPointSubscriptions()
        {
            // Any exception is logged and swallowed. Because AddSignups runs only after the loop,
            // a failure inside the loop leaves the new pipe with no signups at all.
            try
            {
                if (null != _piDataPipe)
                    _piDataPipe.Dispose();
                _piDataPipe = null;
                // Snapshot pipe type: the pipe reports new snapshot values of the signed-up
                // points, which CheckForPIPointUpdateEvents drains on each timer tick.
                _piDataPipe = new PIDataPipe(AFDataPipeType.Snapshot);
                List<PIPoint> pipointsToSubscribeTo = new List<PIPoint>();

                // Each configuration row's Source column holds the PI point name to look up on
                // _piServer.
                foreach (ValueCollection row in (List<ValueCollection>)_OSIConfig.OSIPIPointConfigTable.getRows())
                {
                    string source = row.getStringValue("Source");
                    PIPoint pipoint;
                    // TryFindPIPoint returns false instead of throwing for a point that does not
                    // exist. Such rows keep their property but never receive pipe updates.
                    if (!PIPoint.TryFindPIPoint(_piServer, source, out pipoint))
                        continue;

                    pipointsToSubscribeTo.Add(pipoint);
                }

                // All found points are signed up in one batch call after the loop.
                _piDataPipe.AddSignups(pipointsToSubscribeTo);

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in ConfigureOSIPIPointSubscriptions.", e);
            }
        }

        /// <summary>
        /// For each row in the OSIPIVirtualDirectories table in config add it to quararex file repository. 
        /// </summary>
        private void ConfigureOSIPIVirtualDirectories()
        {
            // Each row registers one extra virtual directory through AddVirtualDirectory, using
            // its name and path columns. This runs only from Init and only when the scan rate is
            // nonzero.
            foreach (ValueCollection row in (List<ValueCollection>)_OSIConfig.OSIPIVirtualDirectoriesTable.getRows())
            {
                //get the properties from the OSI Config
                string name = row.getStringValue("name");
                string path = row.getStringValue("path");
                AddVirtualDirectory(name, path);
            }
        }

        /// <summary>
        /// Every few seconds, we will check to see if any of the attributes that we are monitoring in AF has changed values.  We will use the pipataPipe.GetUpdateEvents to find changes. 
        /// We will trigger quararex events here if an attribute has changed that we want to know about. 
        /// </summary>
        private void _attributeUpdate_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // PI points are checked before AF attributes. Each check catches and logs its own
            // errors, so one failing check does not stop the other, and this outer catch only sees
            // failures outside them.
            try
            {
                CheckForPIPointUpdateEvents();
                CheckForElementAttributeUpdateEvents();
            }
            catch (Exception ex)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in _attributeUpdate_Elapsed.", ex);
            }
        }

        /// <summary>
        /// Check each update event that happened by checking the overarching pipedataPipe object.  Once we find an event, determine which element had a property that changed, determine what
        /// the new value it, look up the name of it in our config file, then fire an event.  
        /// </summary>
        private void CheckForElementAttributeUpdateEvents()
        {
            try
            {
                // A null pipe means it has not been built yet, so the whole poll is skipped.
                if (null != _afDataPipe)
                {
                    // GetUpdateEvents returns the events collected since the previous call, so
                    // each change is handled on one tick only.
                    AFListResults<AFAttribute, AFDataPipeEvent> results = _afDataPipe.GetUpdateEvents();

                    // loop through each event
                    foreach (AFDataPipeEvent evt in results)
                    {
                        // get the AFValue
                        AFValue afValue = evt.Value;

                        // get the AFAttribute
                        AFAttribute afAttribute = afValue.Attribute;

                        // Empty strings mark an event that cannot be tied to a named attribute on
                        // an element. Such events are dropped by the check below and fire nothing.
                        string attributeName = "";
                        string attributeElementUniqueID = "";

                        if (afAttribute != null)
                        {
                            attributeName = afAttribute.Name;

                            if (afAttribute.Element != null)
                                attributeElementUniqueID = afAttribute.Element.UniqueID;
                        }

                        // Both the element id and the attribute name must be known. An attribute
                        // whose Element is null fails here.
                        if (attributeElementUniqueID != "" && attributeName != "")
                        {
                            ValueCollection parameters = new ValueCollection();
                            ValueCollection dataValues = new ValueCollection();
                            // The four fields match the OSIPI.AFAttributeUpdateEvent shape built
                            // in DefineMetadata. The element column carries the element's
                            // UniqueID, not its name, and the value is sent as its ToString text.
                            // For example, a Double 12.5 arrives as '12.5' in the current culture.
                            dataValues.Add(AFDATA_PIPE_ATTR_NAME, new StringPrimitive(attributeName));
                            dataValues.Add(AFDATA_PIPE_ATTR_TYPE, new StringPrimitive(afAttribute.Type.Name));
                            dataValues.Add(AFDATA_PIPE_ELEMENT_NAME, new StringPrimitive(attributeElementUniqueID));
                            dataValues.Add(AFDATA_PIPE_VALUEE, new StringPrimitive(afValue.Value.ToString()));

                            // The event is raised on this thing's binding name as
                            // UpdatedAttributeValue, the event declared in the class annotations.
                            // One event is fired per qualifying pipe event.
                            this.getClient().fireEvent(RelationshipTypes.QuararexEntityTypes.Things, this.getBindingName(), "UpdatedAttributeValue", dataValues, 1000);
                        }

                    }

                    // updateSubscribedEvents runs once per poll, even when the batch held no
                    // events.
                    this.updateSubscribedEvents(60000);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in CheckForElementAttributeUpdateEvents.", e);
            }
        }

        /// <summary>
        /// Check each update event that happened by checking the overarching pi datapipeobject.  Once we find an event, determine which tag had a property that changed. then set the property
        /// on the virtual device. 
        /// </summary>
        private void CheckForPIPointUpdateEvents()
        {
            try
            {
                // With no pipe built yet, nothing is read or pushed on this tick.
                if (null != _piDataPipe)
                {
                    // The argument caps how many events one call returns.
                    AFListResults<PIPoint, AFDataPipeEvent> results = _piDataPipe.GetUpdateEvents(1000);

                    // loop through each event
                    foreach (AFDataPipeEvent evt in results)
                    {
                        // get the AFValue object
                        AFValue afValue = evt.Value;

                        // Maps the point's server-side name back to the configured property name.
                        // When no configuration row matches, the sanitized point name is used
                        // instead.
                        string propName = GetPropertyNameFromPIPointName(afValue.PIPoint.Name);
                        // If no property definition exists under that name, propDef is null and
                        // the next line throws. The outer catch then logs the error, and the rest
                        // of this batch is neither set nor pushed.
                        PropertyDefinition propDef = getThingShape().getPropertyDefinition(propName);
                        string sourceType = propDef.getAspects().getAspect("SourceType").getStringValue();
                        Type pointType = Type.GetType(sourceType);

                        // Get the BaseType from the property definition
                        BaseTypes baseType = propDef.getBaseType();
                        // convert the value from the evt to the property's BaseType
                        IPrimitiveType converted = BaseTypes.ConvertToPrimitive(afValue.Value, baseType);

                        // get the timestamp from the value and convert it to UTC
                        DateTime timestamp = afValue.Timestamp.UtcTime;
                        // set quality to GOOD...we could set it to the value.IsGood property
                        QualityStatus quality = QualityStatus.GOOD;

                        VTQ val = new VTQ(converted, timestamp, quality);

                        // push the property to the platform
                        this.setPropertyVTQ(propName, val, true);
                    }

                    // One background push per poll sends every VTQ set above. It runs even when
                    // the batch was empty.
                    UpdateSubscribedPropertiesinBackground();

                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in CheckForPIPointUpdateEvents.", e);
            }
        }

        // Starts a dedicated thread on every call rather than using the pool. The lock in
        // UpdateSubscribedPropertiesIfConnected makes concurrent push threads take turns instead
        // of running in parallel.
        public void UpdateSubscribedPropertiesinBackground()
        {
            Thread exports = new Thread(new ThreadStart(this.UpdateSubscribedPropertiesIfConnected));
            exports.Start();
        }

        // Pushes subscribed property values to the platform while holding _updateLock. A failure
        // is logged with its platform code when one is available and is not retried here.
        private void UpdateSubscribedPropertiesIfConnected()
        {
            // make sure two threads aren't trying to update props at the same time
            lock (this._updateLock)
            {
                try
                {
                    // The client's MessageTimeout setting, converted to an int, is passed to
                    // updateSubscribedProperties as its timeout.
                    this.updateSubscribedProperties(Convert.ToInt32(this.getClient().getClientConfigurator().MessageTimeout));
                }
                catch (Exception ex)
                {
                    string twexceptionstring = "";
                    // For a TwApiException, its Code is added to the log text. Other exceptions
                    // are logged without a code.
                    if (ex is TwApiException)
                    {
                        twexceptionstring = String.Format("twApiCode: {0}", ((TwApiException)ex).Code);
                    }
                    LoggerFactory.Log(_logger, TraceEventType.Error, "Error sending property updates to the Platform (updateSubscribedProperties failed). " + twexceptionstring, ex);
                }
            }
        }

        /// <summary>
        /// Invokes a service on the platform to sync permissions
        /// </summary>
        public void UpdateWritePermissions()
        {
            try
            {
                // The platform service UpdateWritePermissions receives IsWritePermissionsDisabled
                // as its boolean parameter 'value', invoked on this binding. Failures are logged
                // and not rethrown.
                ValueCollection param = new ValueCollection();
                param.SetBooleanValue("value", _OSIConfig.IsWritePermissionsDisabled);

                this.getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things, _bindingName, "UpdateWritePermissions", param, 10000);
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error while connecting to updateWritePermisions.", e);
            }
        }

        /// <summary>
        /// Get the current value of each PIPoint from PI and update the value on the Quararex platform. 
        /// </summary>
        public override void synchronizeState()
        {
            // The base class sync runs first. Then the current snapshot of every configured point
            // is read, set as its property value and pushed.
            base.synchronizeState();

            //foreach property I want a current value

            InitializeCurrentValueOfPropertyCollection(_OSIConfig.OSIPIPointConfigTable);

        }

        /// <summary>
        /// For each row in the OSIPiPointConfigTable add it to the propertyCollection.   
        /// </summary>
        /// <param name="itemTable"></param>
        private void AddItemsToPropertyCollection(InfoTable itemTable)
        {
            // A null table is a no-op. Otherwise each row defines one property unless a property
            // of that name already exists.
            if (itemTable != null)
            {
                //loop through all items in the table and add them to collection along with necessary aspects
                PropertyDefinitionCollection properties = this.getThingShape().getPropertyDefinitions();

                foreach (ValueCollection vc in (List<ValueCollection>)itemTable.getRows())
                {
                    string name = vc.getStringValue("name");
                    // valueOf turns the BaseType column into the platform base type. ValidateItem
                    // checks this for rows arriving through AddPIPointsForSubscription; rows from
                    // the saved table are not rechecked here.
                    BaseTypes baseType = BaseTypes.valueOf(vc.getStringValue("BaseType"));
                    AspectCollection aspects = new AspectCollection();
                    aspects.Add(Aspects.ASPECT_ISREADONLY, new BooleanPrimitive(false));
                    // Source and SourceType are stored as property aspects. The update paths read
                    // SourceType back from the property definition, so the aspect must be set when
                    // the property is defined.
                    aspects.Add("Source", new StringPrimitive(vc.getStringValue("Source")));
                    aspects.Add("SourceType", new StringPrimitive(vc.getStringValue("SourceType")));
                    aspects.Add(Aspects.ASPECT_DATACHANGETYPE, new StringPrimitive(DataChangeType.VALUE.name()));
                    aspects.Add("pushType", new StringPrimitive(DataChangeType.VALUE.name()));

                    // A name that is already defined is logged as a warning and keeps its first
                    // definition. This covers both an earlier call and a duplicate row in the same
                    // table.
                    if (properties.ContainsKey(name))
                    {
                        LoggerFactory.Log(_logger, TraceEventType.Warning, "Property [{0}] has already been added to collection, ignoring...", name);
                    }
                    else
                    {
                        // The property gets an empty description and is writable, since isReadOnly
                        // is set to false above.
                        this.defineProperty(name, "", baseType, aspects);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve the current value from the PI point and update the value of the Quararex property.
        /// </summary>
        /// <param name="itemTable"></param>
        private void InitializeCurrentValueOfPropertyCollection(InfoTable itemTable)
        {
            // Any exception ends the loop and is logged. Values already set stay set, but the
            // background push after the loop is skipped for them.
            try
            {
                if (itemTable != null)
                {

                    //loop through all items in the table and add them to collection along with necessary aspects

                    foreach (ValueCollection vc in (List<ValueCollection>)itemTable.getRows())
                    {
                        string source = vc.getStringValue("Source");
                        PIPoint pipoint;
                        // Rows whose point is not found on the PI server are skipped, leaving the
                        // property without a value.
                        if (!PIPoint.TryFindPIPoint(_piServer, source, out pipoint))
                            continue;

                        // CurrentValue reads the point's snapshot straight from the server,
                        // independent of the data pipe.
                        AFValue afValue = pipoint.CurrentValue();

                        // The property name is resolved from the point's server-side name. A row
                        // whose Source differs only in case still maps correctly, because the
                        // lookup ignores case.
                        string propName = GetPropertyNameFromPIPointName(pipoint.Name);
                        PropertyDefinition propDef = getThingShape().getPropertyDefinition(propName);
                        string sourceType = propDef.getAspects().getAspect("SourceType").getStringValue();
                        Type pointType = Type.GetType(sourceType);

                        // Get the BaseType from the property definition
                        BaseTypes baseType = propDef.getBaseType();
                        // convert the value from the evt to the property's BaseType
                        IPrimitiveType converted = BaseTypes.ConvertToPrimitive(afValue.Value, baseType);

                        // get the timestamp from the value and convert it to UTC
                        DateTime timestamp = afValue.Timestamp.UtcTime;
                        // set quality to GOOD...we could set it to the value.IsGood property
                        QualityStatus quality = QualityStatus.GOOD;

                        VTQ val = new VTQ(converted, timestamp, quality);

                        // push the property to the platform
                        this.setPropertyVTQ(propName, val, true);
                    }

                    UpdateSubscribedPropertiesinBackground();

                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in InitializeCurrentValueOfPropertyCollection.", e);
            }
        }

        /// <summary>
        /// Finds the property name configured for the pipoint, else converts the pipoint name to a valid quararex property name. 
        /// </summary>
        /// <param name="pipointName"></param>
        /// <returns></returns>
        private string GetPropertyNameFromPIPointName(string piPointName)
        {
            // Scans the configuration rows in order and returns the name of the first row whose
            // Source equals the point name, ignoring case. For example, point 'tank.level' matches
            // a row with Source 'TANK.LEVEL' and returns that row's name.
            foreach (ValueCollection row in (List<ValueCollection>)_OSIConfig.OSIPIPointConfigTable.getRows())
            {
                if (string.Equals(row.getStringValue("Source"), piPointName, StringComparison.OrdinalIgnoreCase))
                {
                    return row.getStringValue("name");
                }
            }
            // The fallback replaces '.', ':', space and '/' with '_', so 'Area1:Pump 2/Flow'
            // becomes 'Area1_Pump_2_Flow'. All other characters pass through unchanged.
            return piPointName.Replace(".", "_").Replace(":", "_").Replace(" ", "_").Replace("/", "_");
        }

        /// <summary>
        /// Sets the sub directory of the hierarchy files manager to the folder of the given database.
        /// The database name has to be a single folder name.
        /// </summary>
        /// <param name="database"></param>
        private void SetHierarchySubDirectory(string database)
        {
            // The database name becomes a folder name under the file manager's root. Empty names,
            // '.', '..' and names containing invalid file-name characters are refused; '/' is one
            // of them on every platform. For example, 'Plant' passes while 'Plant/North' throws.
            if (string.IsNullOrEmpty(database) || database == "." || database == ".." || database.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new GenericHTTPException(string.Format("The database name [{0}] cannot be used as a folder name.", database), RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
            }
            // SubDirectory is shared state on the single file manager. Every later
            // CreateHierarchyFile call writes under this folder until another service sets it
            // again.
            _fileManager.SubDirectory = database;
        }

        #region Helper Functions

        // Appends one row for each element returned by an AF hierarchy search rooted at e's path.
        // The search, not this method, decides which descendants are returned. Each row carries an
        // empty attributes table and the same element columns that GetAFElements fills.
        private InfoTable GetElementsNotRecursive(InfoTable t, AFElement e)
        {
            IList<AFSearchToken> tokens = new List<AFSearchToken>();
            // get all children
            tokens.Add(new AFSearchToken(AFSearchFilter.Root, AFSearchOperator.Equal, e.GetPath(e.Database), null));
            // AFElementSearch is disposable. It is released when this block ends, after all rows
            // have been built from its results.
            using (AFElementSearch search = new AFElementSearch(e.Database, "Hierarchy", tokens))
            {
                // search for elements triggered by the FindElements call
                IEnumerable<AFElement> foundElements = search.FindElements(0, true, 0);

                try
                {
                    foreach (AFElement direct in foundElements)
                    {
                        string parentID = string.Empty;
                        string parentName = string.Empty;
                        AFElement parent = direct.Parent;
                        // Root-level elements have no Parent, so their parent columns stay empty
                        // strings.
                        if (parent != null)
                        {
                            parentID = direct.Parent.UniqueID;
                            parentName = direct.Parent.Name;
                        }

                        string templateName = string.Empty;
                        OSIsoft.AF.Asset.AFElementTemplate template = direct.Template;
                        if (template != null)
                            templateName = direct.Template.Name;

                        // handle attributes
                        InfoTable attributes = new InfoTable(getDataShapeDefinition("OSIPI.AFAttributes"));

                        ValueCollection elements = new ValueCollection();
                        elements.SetStringValue(AFELEMENT_NAME, direct.Name);
                        elements.SetStringValue(AFELEMENT_DESC, direct.Description);
                        elements.SetStringValue(AFELEMENT_TEMPLATE, templateName);
                        elements.SetStringValue(AFELEMENT_CATEGORY, direct.CategoriesString);
                        elements.SetStringValue(AFELEMENT_TEMPLATEID, parentName);
                        elements.SetStringValue(AFELEMENT_PARENTID, parentID);
                        elements.SetStringValue(AFELEMENT_UNIQUEID, direct.UniqueID);
                        elements.SetStringValue(AFDATABASE, direct.Database.Name);
                        elements.SetInfoTableValue(AFELEMENT_ATTRIBUTES, attributes);

                        t.addRow(elements);
                    }
                }
                catch (Exception e1)
                {
                    LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetElementsNotRecursive", e1);
                    // The caught exception is kept as the inner exception of the
                    // GenericHTTPException returned to the platform, with internal-error status.
                    throw new GenericHTTPException("Error in GetElementsNotRecursive", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e1);
                }
            }
            return t;
        }

        // Walks e's child collection depth-first, adding each child's row before descending into
        // it. The output is therefore in pre-order: child A, then all of A's descendants, then
        // child B.
        private InfoTable GetElementsRecursive(InfoTable t, AFElement e)
        {
            try
            {
                foreach (AFElement elem in e.Elements)
                {
                    string parentName = string.Empty;
                    AFElement parent = elem.Parent;
                    if (parent != null)
                    {
                        parentName = elem.Parent.Name;
                    }

                    string templateName = string.Empty;
                    OSIsoft.AF.Asset.AFElementTemplate template = elem.Template;
                    if (null != template)
                        templateName = elem.Template.Name;


                    // handle attributes
                    InfoTable attributes = new InfoTable(getDataShapeDefinition("OSIPI.AFAttributes"));

                    ValueCollection elements = new ValueCollection();
                    elements.SetStringValue(AFELEMENT_NAME, elem.Name);
                    elements.SetStringValue(AFELEMENT_DESC, elem.Description);
                    elements.SetStringValue(AFELEMENT_TEMPLATE, templateName);
                    elements.SetStringValue(AFELEMENT_CATEGORY, elem.CategoriesString);
                    elements.SetStringValue(AFELEMENT_TEMPLATEID, parentName);
                    elements.SetStringValue(AFELEMENT_UNIQUEID, elem.UniqueID);
                    elements.SetStringValue(AFDATABASE, elem.Database.Name);
                    elements.SetInfoTableValue(AFELEMENT_ATTRIBUTES, attributes);

                    t.addRow(elements);

                    // The recursive call returns the same InfoTable it was given. Reassigning t
                    // keeps collecting into that one table.
                    t = GetElementsRecursive(t, elem);
                }
            }
            catch (Exception e1)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetElementsRecursive", e1);
                throw new GenericHTTPException("Error in GetElementsRecursive", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e1);
            }
            return t;
        }
        #endregion //Helper Functions

        #endregion //Internals

        #region Services

        #region AF Hierarchy Services
        /// <summary>
        /// Gets all of the AFElements from the AF Server in the database specified. This is a recursive call to get all elements and attributes from AF. 
        /// </summary>
        /// <param name="database"></param>
        /// <param name="FilterByTopLevelElementName"></param>
        /// <param name="ReturnTopLevelOnly"></param>
        /// <returns>Returns AF Elements </returns>
        [QuararexServiceDefinition(name = "GetAFElements", description = "Get OSIPI Elements of AF")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFElements" })]
        public InfoTable GetAFElements([QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database
                , [QuararexServiceParameter(name = "FilterByTopLevelElementName", description = "Pass in the top level element to filter. Empty string will return all elements for database", baseType = "STRING")] String FilterByTopLevelElementName
                , [QuararexServiceParameter(name = "ReturnTopLevelOnly", description = "If true, will only return the top level elements", baseType = "BOOLEAN")] bool ReturnTopLevelOnly)
        {
            // Table for the result. A null or 'Configuration' database returns it empty.
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFElements"));

            // 'Configuration' is treated like a null name and yields the empty table. GetDatabases
            // hides that database too.
            if (database == null || database == "Configuration") return t;

            // Any exception, such as an unknown database name making the lookup fail, is logged
            // and rethrown as a GenericHTTPException with internal-error status.
            try
            {
                AFDatabase AFdb = _piSystem.Databases[database];

                // Only the database's top-level elements are visited here. Deeper elements come
                // from GetElementsNotRecursive.
                foreach (AFElement elem in AFdb.Elements)
                {
                    // A null or empty filter accepts every root. Otherwise the root's name must
                    // match exactly, including case.
                    if (string.IsNullOrEmpty(FilterByTopLevelElementName) || FilterByTopLevelElementName == elem.Name)
                    {
                        string parentName = string.Empty;
                        string parentID = string.Empty;
                        AFElement parent = elem.Parent;
                        if (parent != null)
                        {
                            parentName = elem.Parent.Name;
                            parentID = elem.Parent.UniqueID;
                        }

                        string templateName = string.Empty;
                        OSIsoft.AF.Asset.AFElementTemplate template = elem.Template;
                        if (template != null)
                            templateName = elem.Template.Name;

                        // handle attributes
                        InfoTable attributes = new InfoTable(getDataShapeDefinition("OSIPI.AFAttributes"));
                        foreach (OSIsoft.AF.Asset.AFAttribute attr in elem.Attributes)
                        {
                            // GetValue reads each attribute's current value, so the cost of this
                            // service grows with the number of attributes on every matched root.
                            AFValue attrvalue = attr.GetValue();
                            string valueString = string.Empty;
                            // A null AFValue leaves the value column empty. An attribute with no
                            // .NET type leaves valueType empty rather than 'String'.
                            if (attrvalue != null)
                                valueString = attrvalue.Value.ToString();

                            string valueType = string.Empty;
                            if (attr.Type != null)
                                valueType = attr.Type.Name;

                            ValueCollection vc = new ValueCollection();
                            vc.SetStringValue(AFATTRIBUTE_NAME, attr.Name);
                            vc.SetStringValue(AFATTRIBUTE_DESCRIPTION, attr.Description);
                            vc.SetStringValue(AFATTRIBUTE_CATEGORY, attr.CategoriesString);
                            vc.SetStringValue(AFATTRIBUTE_UOM, attr.DefaultUOM);
                            vc.SetStringValue(AFATTRIBUTE_TYPE, valueType);
                            vc.SetStringValue(AFATTRIBUTE_VALUE, valueString);
                            attributes.addRow(vc);
                        }


                        ValueCollection elements = new ValueCollection();
                        elements.SetStringValue(AFELEMENT_NAME, elem.Name);
                        elements.SetStringValue(AFELEMENT_DESC, elem.Description);
                        elements.SetStringValue(AFELEMENT_TEMPLATE, templateName);
                        elements.SetStringValue(AFELEMENT_CATEGORY, elem.CategoriesString);
                        elements.SetStringValue(AFELEMENT_TEMPLATEID, parentName);
                        elements.SetStringValue(AFELEMENT_PARENTID, parentID);
                        elements.SetStringValue(AFELEMENT_UNIQUEID, elem.UniqueID);
                        elements.SetStringValue(AFDATABASE, elem.Database.Name);
                        elements.SetInfoTableValue(AFELEMENT_ATTRIBUTES, attributes);
                        t.addRow(elements);

                        // With ReturnTopLevelOnly false, each root's descendants are appended
                        // directly after the root's own row, so the output is grouped by root.
                        if (!ReturnTopLevelOnly)
                            t = GetElementsNotRecursive(t, elem);


                    }
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetAFElements", e);
                throw new GenericHTTPException("Error in GetAFElements", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
            return t;
        }

        [QuararexServiceDefinition(name = "GetAFElement", description = "Get target AF element.")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFElements" })]
        public InfoTable GetAFElement([QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database
                                , [QuararexServiceParameter(name = "elementId", description = "GUID of the target AF element to return.", baseType = "STRING")] String elementId)
        {
            // Same row layout as GetAFElements, but for one element found by GUID, with every
            // attribute listed.
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFElements"));

            if (database == null || database == "Configuration") return t;

            try
            {

                // A non-GUID elementId makes new Guid throw a FormatException, which the catch
                // below wraps.
                Guid guidTemp = new Guid(elementId);
                // FindElement searches the whole PISystem, so the database parameter only matters
                // for the early return above.
                OSIsoft.AF.Asset.AFElement elem = OSIsoft.AF.Asset.AFElement.FindElement(_piSystem, guidTemp);

                string parentName = string.Empty;
                string parentID = string.Empty;
                AFElement parent = elem.Parent;
                if (parent != null)
                {
                    parentName = elem.Parent.Name;
                    parentID = elem.Parent.UniqueID;
                }

                string templateName = string.Empty;
                OSIsoft.AF.Asset.AFElementTemplate template = elem.Template;
                if (template != null)
                    templateName = elem.Template.Name;

                // handle attributes
                InfoTable attributes = new InfoTable(getDataShapeDefinition("OSIPI.AFAttributes"));
                foreach (OSIsoft.AF.Asset.AFAttribute attr in elem.Attributes)
                {
                    AFValue attrvalue = attr.GetValue();
                    // A bad-quality or null value still produces a row, with a placeholder text
                    // and type 'String'. Every attribute of the element therefore appears exactly
                    // once in the table.
                    if (attrvalue.IsGood && attrvalue.Value != null)
                    {
                        string valueString = string.Empty;
                        if (attrvalue != null)
                        {
                            valueString = attrvalue.Value.ToString();
                        }

                        // 'String' is the default type when the attribute reports no .NET Type.
                        string valueType = "String";
                        if (attr.Type != null)
                            valueType = attr.Type.Name;

                        ValueCollection vc = new ValueCollection();
                        vc.SetStringValue(AFATTRIBUTE_NAME, attr.Name);
                        vc.SetStringValue(AFATTRIBUTE_DESCRIPTION, attr.Description);
                        vc.SetStringValue(AFATTRIBUTE_CATEGORY, attr.CategoriesString);
                        vc.SetStringValue(AFATTRIBUTE_UOM, attr.DefaultUOM);
                        vc.SetStringValue(AFATTRIBUTE_TYPE, valueType);
                        vc.SetStringValue(AFATTRIBUTE_VALUE, valueString);
                        attributes.addRow(vc);
                    }
                    else
                    {
                        string valueString = "AF attribute \'Bad Quality\' or null AF value.";
                        string valueType = "String";

                        ValueCollection vc = new ValueCollection();
                        vc.SetStringValue(AFATTRIBUTE_NAME, attr.Name);
                        vc.SetStringValue(AFATTRIBUTE_DESCRIPTION, attr.Description);
                        vc.SetStringValue(AFATTRIBUTE_CATEGORY, attr.CategoriesString);
                        vc.SetStringValue(AFATTRIBUTE_UOM, attr.DefaultUOM);
                        vc.SetStringValue(AFATTRIBUTE_TYPE, valueType);
                        vc.SetStringValue(AFATTRIBUTE_VALUE, valueString);
                        attributes.addRow(vc);
                    }
                }



                ValueCollection elements = new ValueCollection();
                elements.SetStringValue(AFELEMENT_NAME, elem.Name);
                elements.SetStringValue(AFELEMENT_DESC, elem.Description);
                elements.SetStringValue(AFELEMENT_TEMPLATE, templateName);
                elements.SetStringValue(AFELEMENT_CATEGORY, elem.CategoriesString);
                elements.SetStringValue(AFELEMENT_TEMPLATEID, parentName);
                // The parent id is written only for elements that have a parent. For a root
                // element the column is left unset.
                if (elem.Parent != null)
                {
                    elements.SetStringValue(AFELEMENT_PARENTID, elem.Parent.UniqueID);
                }
                elements.SetStringValue(AFELEMENT_UNIQUEID, elem.UniqueID);
                elements.SetStringValue(AFDATABASE, elem.Database.Name);
                elements.SetInfoTableValue(AFELEMENT_ATTRIBUTES, attributes);
                t.addRow(elements);

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetAFElement", e);
                throw new GenericHTTPException("Error in GetAFElement", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
            return t;
        }

        /// <summary>
        /// Gets all of the AFElementTemplates from the AF Server in the database specified.  
        /// </summary>
        /// <param name="database"></param>
        /// <param name="FilterByElementTemplate"></param>
        /// <returns></returns>
        [QuararexServiceDefinition(name = "GetAFElementTemplates", description = "Get OSIPI ElementTemplates of AF")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFElementTemplates" })]
        public InfoTable GetAFElementTemplates([QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database
                , [QuararexServiceParameter(name = "FilterByElementTemplate", description = "Pass in the element template to filter. Empty string will return all element templates for database", baseType = "STRING")] String FilterByElementTemplate)
        {
            // Lists element templates with their attribute templates. A null or 'Configuration'
            // database gives the empty table.
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFElementTemplates"));

            if (database == null || database == "Configuration") return t;

            try
            {
                AFDatabase AFdb = _piSystem.Databases[database];

                // FilterBy(typeof(AFElement)) keeps templates whose instances are elements.
                // Templates for other AF object kinds, such as event frames, are left out.
                AFNamedCollectionList<AFElementTemplate> element_templates = AFdb.ElementTemplates.FilterBy(typeof(AFElement));

                foreach (AFElementTemplate template in element_templates)
                {
                    // An empty filter returns every element template. Otherwise only the template
                    // with exactly this name is returned.
                    if (string.IsNullOrEmpty(FilterByElementTemplate) || FilterByElementTemplate == template.Name)
                    {
                        // handle attributes
                        InfoTable attributes = new InfoTable(getDataShapeDefinition("OSIPI.AFAttributes"));

                        // Attribute templates describe structure only, so each row has name,
                        // description, category, UOM and type but no value.
                        foreach (OSIsoft.AF.Asset.AFAttributeTemplate attr in template.AttributeTemplates)
                        {
                            string valueType = "String";
                            if (attr.Type != null)
                                valueType = attr.Type.Name;

                            ValueCollection vc = new ValueCollection();
                            vc.SetStringValue(AFATTRIBUTE_NAME, attr.Name);
                            vc.SetStringValue(AFATTRIBUTE_DESCRIPTION, attr.Description);
                            vc.SetStringValue(AFATTRIBUTE_CATEGORY, attr.CategoriesString);
                            vc.SetStringValue(AFATTRIBUTE_UOM, attr.DefaultUOM);
                            vc.SetStringValue(AFATTRIBUTE_TYPE, valueType);
                            attributes.addRow(vc);

                        }


                        ValueCollection elements = new ValueCollection();
                        // Template rows reuse the element column names (uniqueId, name,
                        // description, category, attributes) defined for the
                        // OSIPI.AFElementTemplates shape.
                        elements.SetStringValue(AFELEMENT_UNIQUEID, template.UniqueID);
                        elements.SetStringValue(AFELEMENT_NAME, template.Name);
                        elements.SetStringValue(AFELEMENT_DESC, template.Description);
                        elements.SetStringValue(AFELEMENT_CATEGORY, template.CategoriesString);
                        elements.SetInfoTableValue(AFELEMENT_ATTRIBUTES, attributes);
                        t.addRow(elements);
                    }
                }

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetAFElementTemplates", e);
                throw new GenericHTTPException("Error in GetAFElementTemplates", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
            return t;
        }

        /// <summary>
        /// Gets all of the AFElements from the AF Server in the database specified. This is a recursive call to get all elements and attributes from AF. 
        /// </summary>
        /// <param name="database"></param>
        /// <returns>Returns json for hierarchy changes</returns>
        [QuararexServiceDefinition(name = "GetAFChangeSet", description = "Get OSIPI hierarchy changes")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "JSON")]
        public JSONPrimitive GetAFChangeSet([QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database)
        {
            // The result is an empty string for unusable database names, and otherwise the JSON
            // text of the change set.
            string changeSet = "";

            // Unlike the element services, an empty name also returns early here, before
            // SetHierarchySubDirectory would reject it.
            if (database == null || database == "Configuration" || database == "") return JSONPrimitive.convertFromObject(changeSet);

            try
            {
                AFDatabase AFdb = _piSystem.Databases[database];

                AFNamedCollectionList<OSIsoft.AF.Asset.AFElementTemplate> afElementTemplates = AFdb.ElementTemplates.FilterBy(typeof(AFElement));
                // The template hierarchy is built from the same FilterBy selection as
                // GetAFElementTemplates.
                AFElementTemplateHierarchyJson templateHierarchy = new AFElementTemplateHierarchyJson(afElementTemplates);

                List<AFElement> allElements = new List<AFElement>();
                // Roots go in first. Then, for each root, every element its hierarchy search
                // returns is added, giving one flat list for AFElementHierarchyJson.
                allElements.AddRange(AFdb.Elements);
                foreach (var rootElem in AFdb.Elements)
                {
                    IList<AFSearchToken> tokens = new List<AFSearchToken>();
                    // get all children
                    tokens.Add(new AFSearchToken(AFSearchFilter.Root, AFSearchOperator.Equal, rootElem.GetPath(rootElem.Database), null));
                    using (AFElementSearch search = new AFElementSearch(rootElem.Database, "Hierarchy", tokens))
                    {
                        // search for all child elements triggered by the FindElements call
                        IEnumerable<AFElement> foundChildElements = search.FindElements();
                        // The search results are added after the roots, so the list starts with
                        // all roots and is followed by each root's search results in root order.
                        allElements.AddRange(foundChildElements);
                    }
                }

                AFElementHierarchyJson elementHierarchy = new AFElementHierarchyJson(allElements);

                //Write out json files for database specified
                SetHierarchySubDirectory(database);
                // Current snapshots are written before the previous files are looked up.
                // HierarchyFilesManager decides which file GetPreviousHierarchyFilePath names
                // relative to the one just written.
                _fileManager.CreateHierarchyFile(templateHierarchy, "AFElementTemplateHierarchy");
                _fileManager.CreateHierarchyFile(elementHierarchy, "AFElementHierarchy");


                AFElementTemplateHierarchyJson previousTemplates = null;
                var previoustemplateHierPath = _fileManager.GetPreviousHierarchyFilePath(templateHierarchy);
                // On the first run for a database no previous file exists, and null is handed to
                // the comparator as the earlier state.
                if (File.Exists(previoustemplateHierPath))
                {
                    previousTemplates = AFElementTemplateHierarchyJson.FromFile(previoustemplateHierPath);
                }


                AFElementHierarchyJson previouselements = null;
                var previouselementHierPath = _fileManager.GetPreviousHierarchyFilePath(elementHierarchy);
                if (File.Exists(previouselementHierPath))
                {
                    previouselements = AFElementHierarchyJson.FromFile(previouselementHierPath);
                }

                var hierarchyComparator = new HierarchyComparator();
                // The comparator receives the current and previous versions of both hierarchies.
                // Its result is serialized with ToJsonString and returned as a JSON primitive.
                changeSet = hierarchyComparator.GetHierarchyChangeSet(templateHierarchy, previousTemplates, elementHierarchy, previouselements).ToJsonString();
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetAFChangeSet", e);
                throw new GenericHTTPException("Error in GetAFChangeSet", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
            return JSONPrimitive.convertFromObject(changeSet);
        }

        /// <summary>
        /// Gets all of the AFElements from the AF Server in the database specified. This is a recursive call to get all elements and attributes from AF. 
        /// </summary>
        /// <param name="database"></param>
        /// <returns>Returns all of the AFElements </returns>
        [QuararexServiceDefinition(name = "GetAFTemplateHierarchy", description = "Get OSIPI AFElementTemplate Hierarchy file into quararex repository")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "STRING")]
        public StringPrimitive GetAFTemplateHierarchy([QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database)
        {
            // There is no early return and no exception wrapping here. Failures in the database
            // lookup surface as raw exceptions, while an unusable folder name throws
            // GenericHTTPException from SetHierarchySubDirectory.
            AFDatabase AFdb = _piSystem.Databases[database];
            AFNamedCollectionList<OSIsoft.AF.Asset.AFElementTemplate> afElementTemplates = AFdb.ElementTemplates.FilterBy(typeof(AFElement));
            AFElementTemplateHierarchyJson templateHierarchy = new AFElementTemplateHierarchyJson(afElementTemplates);

            SetHierarchySubDirectory(database);
            var hierarchyFileName = "AFElementTemplateHierarchy";
            _fileManager.CreateHierarchyFile(templateHierarchy, hierarchyFileName);
            // The relative path is built from the name passed to CreateHierarchyFile plus '.json'.
            // For database 'Plant' it is 'Plant/AFElementTemplateHierarchy.json'.
            var hierarchyRelativeFilePathInVirtualDir = _fileManager.SubDirectory + "/" + hierarchyFileName + ".json";

            // SendFile copies that file from the hierarchy virtual directory, named by its Key,
            // into the OSIPI.HierarchyFilesRepository thing. The same relative path is used on
            // both sides, and the service returns it so callers can locate the file.
            SendFile(_hierarchyFilesVirtualDirectory.Key, hierarchyRelativeFilePathInVirtualDir,
                HIERARCHY_FILES_REPOSITORY, "", hierarchyRelativeFilePathInVirtualDir, 60000, false);

            return new StringPrimitive(hierarchyRelativeFilePathInVirtualDir);
        }

        /// <summary>
        /// Gets all of the AFElements from the AF Server in the database specified. This is a recursive call to get all elements and attributes from AF. 
        /// </summary>
        /// <param name="database"></param>
        /// <returns>Returns all of the AFElements </returns>
        [QuararexServiceDefinition(name = "GetAFElementHierarchy", description = "Get OSIPI AFElement Hierarchy file into quararex repository")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "STRING")]
        public StringPrimitive GetAFElementHierarchy([QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database)
        {
            // Builds the same flat element list as GetAFChangeSet, writes it as
            // 'AFElementHierarchy' under the database folder, sends it to the repository and
            // returns its relative path.
            AFDatabase AFdb = _piSystem.Databases[database];

            List<AFElement> allElements = new List<AFElement>();
            allElements.AddRange(AFdb.Elements);
            foreach (var rootElem in AFdb.Elements)
            {
                IList<AFSearchToken> tokens = new List<AFSearchToken>();
                // get all children
                tokens.Add(new AFSearchToken(AFSearchFilter.Root, AFSearchOperator.Equal, rootElem.GetPath(rootElem.Database), null));
                using (AFElementSearch search = new AFElementSearch(rootElem.Database, "Hierarchy", tokens))
                {
                    // search for all child elements triggered by the FindElements call
                    IEnumerable<AFElement> foundChildElements = search.FindElements();
                    allElements.AddRange(foundChildElements);
                }
            }

            AFElementHierarchyJson elementHierarchy = new AFElementHierarchyJson(allElements);

            SetHierarchySubDirectory(database);
            var hierarchyFileName = "AFElementHierarchy";
            // This is the same file name GetAFChangeSet writes. Calling either service replaces
            // the current element snapshot for the database.
            _fileManager.CreateHierarchyFile(elementHierarchy, "AFElementHierarchy");
            var hierarchyRelativeFilePathInVirtualDir = _fileManager.SubDirectory + "/" + hierarchyFileName + ".json";

            SendFile(_hierarchyFilesVirtualDirectory.Key, hierarchyRelativeFilePathInVirtualDir,
                HIERARCHY_FILES_REPOSITORY, "", hierarchyRelativeFilePathInVirtualDir, 60000, false);

            return new StringPrimitive(hierarchyRelativeFilePathInVirtualDir);
        }

        [QuararexServiceDefinition(name = "GetAFElementHierarchyForRootID", description = "Get OSIPI AFElement Hierarchy for given root AFElement Guid")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "JSON")]
        public JSONPrimitive GetAFElementHierarchyForRootID(
            [QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database,
            [QuararexServiceParameter(name = "rootUniqueID", description = "AFElement UniqueID.", baseType = "STRING")] String rootUniqueID)
        {
            // Only top-level elements are compared with rootUniqueID. An id belonging to a deeper
            // element matches nothing and yields an empty hierarchy.
            AFDatabase AFdb = _piSystem.Databases[database];

            List<AFElement> allElements = new List<AFElement>();
            foreach (var rootElem in AFdb.Elements)
            {
                // The UniqueID strings are compared exactly, so differences in case or formatting
                // mean no match.
                if (rootUniqueID != rootElem.UniqueID) continue;

                IList<AFSearchToken> tokens = new List<AFSearchToken>();
                // get all children
                tokens.Add(new AFSearchToken(AFSearchFilter.Root, AFSearchOperator.Equal, rootElem.GetPath(rootElem.Database), null));
                using (AFElementSearch search = new AFElementSearch(rootElem.Database, "Hierarchy", tokens))
                {
                    // search for all child elements triggered by the FindElements call
                    IEnumerable<AFElement> foundChildElements = search.FindElements();
                    // The root itself is not added, only what its search returns, so the JSON
                    // holds the root's descendants.
                    allElements.AddRange(foundChildElements);
                }
            }
            AFElementHierarchyJson hierarchy = new AFElementHierarchyJson(allElements);

            Guid rootGuid;
            // The GUID check runs after the search but before the id is used as a file name. A
            // non-GUID id therefore never becomes part of a path.
            if (!Guid.TryParse(rootUniqueID, out rootGuid))
            {
                throw new GenericHTTPException(string.Format("The root unique ID [{0}] is invalid.", rootUniqueID), RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
            }

            SetHierarchySubDirectory(database);
            // The file is named after the root id under the database folder.
            // GetAFElementChildLevel writes the same name, so the later call replaces the earlier
            // file.
            _fileManager.CreateHierarchyFile(hierarchy, rootUniqueID);

            return JSONPrimitive.convertFromObject(hierarchy.ToJsonString());
        }

        [QuararexServiceDefinition(name = "GetAFElementChildLevel", description = "Get OSIPI AFElement child level elements for given root AFElement Guid")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "JSON")]
        public JSONPrimitive GetAFElementChildLevel(
            [QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database,
            [QuararexServiceParameter(name = "rootUniqueID", description = "AFElement UniqueID.", baseType = "STRING")] String rootUniqueID)
        {
            // Returns only the direct children of the element found by GUID anywhere in the
            // PISystem. The database argument selects the output folder.
            AFDatabase AFdb = _piSystem.Databases[database];


            List<AFElement> allElements = new List<AFElement>();
            // A malformed id throws a FormatException, and an unknown id gives a null element that
            // fails on the next line. Neither error is wrapped.
            var rootElement = OSIsoft.AF.Asset.AFElement.FindElement(_piSystem, new Guid(rootUniqueID));
            allElements.AddRange(rootElement.Elements);

            AFElementHierarchyJson childHierarchy = new AFElementHierarchyJson(allElements);
            SetHierarchySubDirectory(database);
            _fileManager.CreateHierarchyFile(childHierarchy, rootUniqueID);

            return JSONPrimitive.convertFromObject(childHierarchy.ToJsonString());
        }

        [QuararexServiceDefinition(name = "GetAFElementChildLevelInfoTable", description = "Get OSIPI AFElement child level elements for given root AFElement Guid")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "OSIPI.AFElements" })]
        public InfoTable GetAFElementChildLevelInfoTable(
            [QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database,
            [QuararexServiceParameter(name = "rootUniqueID", description = "AFElement UniqueID.", baseType = "STRING")] String rootUniqueID)
        {
            // Table form of GetAFElementChildLevel: one OSIPI.AFElements row per direct child,
            // each with its attribute values. No file is written.
            AFDatabase AFdb = _piSystem.Databases[database];


            var rootElement = OSIsoft.AF.Asset.AFElement.FindElement(_piSystem, new Guid(rootUniqueID));


            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFElements"));
            // Only the immediate children are listed; their own children are not visited.
            foreach (AFElement elem in rootElement.Elements)
            {
                string parentName = string.Empty;
                string parentID = string.Empty;
                AFElement parent = elem.Parent;
                if (parent != null)
                {
                    parentName = elem.Parent.Name;
                    parentID = elem.Parent.UniqueID;
                }

                string templateName = string.Empty;
                OSIsoft.AF.Asset.AFElementTemplate template = elem.Template;
                if (template != null)
                    templateName = elem.Template.Name;

                // handle attributes
                InfoTable attributes = new InfoTable(getDataShapeDefinition("OSIPI.AFAttributes"));
                foreach (OSIsoft.AF.Asset.AFAttribute attr in elem.Attributes)
                {
                    AFValue attrvalue = attr.GetValue();
                    ValueCollection vc = new ValueCollection();
                    // A bad-quality or null value becomes the placeholder text with type 'String',
                    // as in GetAFElement.
                    if (attrvalue.IsGood && attrvalue.Value != null)
                    {
                        string valueString = "";
                        if (attrvalue != null)
                            valueString = attrvalue.Value.ToString();

                        string valueType = "String";
                        if (attr.Type != null)
                            valueType = attr.Type.Name;

                        vc.SetStringValue(AFATTRIBUTE_NAME, attr.Name);
                        vc.SetStringValue(AFATTRIBUTE_DESCRIPTION, attr.Description);
                        vc.SetStringValue(AFATTRIBUTE_CATEGORY, attr.CategoriesString);
                        vc.SetStringValue(AFATTRIBUTE_UOM, attr.DefaultUOM);
                        vc.SetStringValue(AFATTRIBUTE_TYPE, valueType);
                        vc.SetStringValue(AFATTRIBUTE_VALUE, valueString);
                        attributes.addRow(vc);
                    }
                    else
                    {
                        string valueString = "AF attribute \'Bad Quality\' or null AF value.";
                        string valueType = "String";

                        vc.SetStringValue(AFATTRIBUTE_NAME, attr.Name);
                        vc.SetStringValue(AFATTRIBUTE_DESCRIPTION, attr.Description);
                        vc.SetStringValue(AFATTRIBUTE_CATEGORY, attr.CategoriesString);
                        vc.SetStringValue(AFATTRIBUTE_UOM, attr.DefaultUOM);
                        vc.SetStringValue(AFATTRIBUTE_TYPE, valueType);
                        vc.SetStringValue(AFATTRIBUTE_VALUE, valueString);
                        attributes.addRow(vc);
                    }

                }


                ValueCollection elements = new ValueCollection();
                elements.SetStringValue(AFELEMENT_NAME, elem.Name);
                elements.SetStringValue(AFELEMENT_DESC, elem.Description);
                elements.SetStringValue(AFELEMENT_TEMPLATE, templateName);
                elements.SetStringValue(AFELEMENT_CATEGORY, elem.CategoriesString);
                elements.SetStringValue(AFELEMENT_TEMPLATEID, parentName);
                // Every listed element is a child of rootElement, so Parent is set and its
                // UniqueID can be read directly.
                elements.SetStringValue(AFELEMENT_PARENTID, elem.Parent.UniqueID);
                elements.SetStringValue(AFELEMENT_UNIQUEID, elem.UniqueID);
                elements.SetStringValue(AFDATABASE, elem.Database.Name);
                elements.SetInfoTableValue(AFELEMENT_ATTRIBUTES, attributes);
                t.addRow(elements);
            }
            return t;
        }

        [QuararexServiceDefinition(name = "GetAFRootElements", description = "Get OSIPI Top level AFElements")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "JSON")]
        public JSONPrimitive GetAFRootElements([QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database)
        {
            // Returns the JSON of the database's top-level elements only. It is also saved as
            // 'RootAFElements' under the database folder.
            AFDatabase AFdb = _piSystem.Databases[database];


            AFElementHierarchyJson hierarchy = new AFElementHierarchyJson(AFdb.Elements);

            SetHierarchySubDirectory(database);
            _fileManager.CreateHierarchyFile(hierarchy, "RootAFElements");

            return JSONPrimitive.convertFromObject(hierarchy.ToJsonString());
        }

        #endregion //AF Hierarchy Services


        #region Event Frame Services

        [QuararexServiceDefinition(name = "GetAFEventFrameDetails", description = "Get OSIPI AFEventFrameDetails")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFEventFrameDetails" })]
        public InfoTable GetAFEventFrameDetails([QuararexServiceParameter(name = "uniqueID", description = "Unique ID of AFEventFrame.", baseType = "STRING")] System.String uniqueID
                                , [QuararexServiceParameter(name = "startTime", description = "", baseType = "DATETIME")] DateTime startTime
                                , [QuararexServiceParameter(name = "endTime", description = "", baseType = "DATETIME")] DateTime endTime
                                , [QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database)
        {
            // Builds one OSIPI.AFEventFrameDetails row for the frame found by GUID. The row nests
            // three tables: annotations, the allowed values of the frame's Reason enumeration and
            // the frame's attributes with good values. The database is used only to look up the
            // enumeration set.
            AFDatabase AFdb = _piSystem.Databases[database];


            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFEventFrameDetails"));
            InfoTable customAttributesTable = new InfoTable(getDataShapeDefinition("OSIPI.AFAttributes"));
            InfoTable enumSetTable = new InfoTable(getDataShapeDefinition("OSIPI.EnumDS"));
            InfoTable commentsTable = new InfoTable(getDataShapeDefinition("OSIPI.Comments"));

            // The frame is found by GUID across the whole PISystem. A malformed id throws a
            // FormatException, which is not wrapped here.
            Guid guidTemp = new Guid(uniqueID);
            AFEventFrame eventFrame = AFEventFrame.FindEventFrame(_piSystem, guidTemp);

            string reason_attrValue = String.Empty;
            string changeHistory = String.Empty;
            string comment = String.Empty;

            // When Attributes is null, the three nested tables stay empty and only the frame's own
            // fields are filled.
            if (eventFrame.Attributes != null)
            {

                // Each annotation becomes one OSIPI.Comments row. UpdateAFEventFrame later matches
                // the ID text to decide which annotation to edit.
                IList<AFAnnotation> comments = eventFrame.GetAnnotations();
                if (comments != null)
                {
                    foreach (AFAnnotation annotation in comments)
                    {
                        ValueCollection vc = new ValueCollection();
                        vc.Add(AF_COMMENTS_ID, new StringPrimitive(annotation.ID.ToString()));
                        vc.Add(AF_COMMENTS_CREATOR, new StringPrimitive(annotation.Creator.ToString()));
                        vc.Add(AF_COMMENTS_CREATIONDATE, new DatetimePrimitive(annotation.CreationDate));
                        vc.Add(AF_COMMENTS_MODIFIER, new StringPrimitive(annotation.Modifier.ToString()));
                        vc.Add(AF_COMMENTS_MODIFYDATE, new DatetimePrimitive(annotation.ModifyDate));
                        vc.Add(AF_COMMENTS_VALUE, new StringPrimitive(annotation.Value.ToString()));
                        commentsTable.addRow(vc);
                    }
                }

                // The Reason attribute is located by its AF trait, not by its name.
                OSIsoft.AF.Asset.AFAttributeTrait reasonTrait = OSIsoft.AF.Asset.AFAttributeTrait.FindAttributeTrait("Reason");
                OSIsoft.AF.Asset.AFAttribute reason_attr = eventFrame.GetAttributeByTrait(reasonTrait);

                if (reason_attr != null)
                {
                    // TypeQualifier names the enumeration set bound to the reason attribute.
                    // FindEnumerationSets is called with a maximum count of 1, so at most that one
                    // set is read, and its value names fill enumSetTable as the allowed choices.
                    string enumSetName = reason_attr.TypeQualifier.ToString();
                    AFNamedCollectionList<AFEnumerationSet> enumSetList = new AFNamedCollectionList<AFEnumerationSet>();
                    enumSetList.Clear();
                    enumSetList = AFEnumerationSet.FindEnumerationSets(AFdb, enumSetName, AFSearchField.Name, AFSortField.Name, AFSortOrder.Ascending, 1);
                    foreach (AFEnumerationSet set in enumSetList)
                    {
                        foreach (AFEnumerationValue enumValue in set)
                        {
                            ValueCollection vc = new ValueCollection();
                            vc.SetStringValue(ENUM_VALUE, enumValue.Name);
                            enumSetTable.addRow(vc);

                        }
                    }
                }

                if (reason_attr != null)
                    reason_attrValue = reason_attr.GetValue().ToString();

                // Only attributes with good, non-null values are listed. Bad ones are left out
                // entirely, unlike the element services, which add a placeholder row.
                foreach (OSIsoft.AF.Asset.AFAttribute attr in eventFrame.Attributes)
                {
                    ValueCollection vc = new ValueCollection();
                    {
                        AFValue attrvalue = attr.GetValue();
                        if (attrvalue.IsGood && attrvalue.Value != null)
                        {
                            string valueString = string.Empty;
                            if (attrvalue != null)
                                valueString = attrvalue.Value.ToString();

                            string valueType = "String";
                            if (attr.Type != null)
                                valueType = attr.Type.Name;

                            vc.SetStringValue(AFATTRIBUTE_NAME, attr.Name);
                            vc.SetStringValue(AFATTRIBUTE_DESCRIPTION, attr.Description);
                            vc.SetStringValue(AFATTRIBUTE_CATEGORY, attr.CategoriesString);
                            vc.SetStringValue(AFATTRIBUTE_UOM, attr.DefaultUOM);
                            vc.SetStringValue(AFATTRIBUTE_TYPE, valueType);
                            vc.SetStringValue(AFATTRIBUTE_VALUE, valueString);
                            customAttributesTable.addRow(vc);
                        }
                    }
                }
            }
            
            ValueCollection efEntries = new ValueCollection();
            efEntries.Add(AFEVENT_FRAME_NAME, new StringPrimitive(eventFrame.Name));
            efEntries.Add(AFEVENT_FRAME_TYPE, new StringPrimitive(eventFrame.Type.ToString()));
            efEntries.Add(AFEVENT_FRAME_UNIQUEID, new StringPrimitive(eventFrame.UniqueID));
            // Convert.ToString returns an empty string when no primary referenced element is set.
            // The same applies to the template below.
            efEntries.Add(AFEVENT_FRAME_PRIMARY_REFERENCED_ELEMENT, new StringPrimitive(Convert.ToString(eventFrame.PrimaryReferencedElement)));
            efEntries.Add(AFEVENT_FRAME_REASON, new StringPrimitive(reason_attrValue));
            efEntries.Add(AFEVENT_FRAME_COMMENT, new StringPrimitive(comment));
            efEntries.Add(AFEVENT_FRAME_CHANGE_HISTORY, new StringPrimitive(changeHistory));
            // Duration is reported in hours here, while GetAFEventFrames reports minutes. A
            // 90-minute frame shows 1.5 here and 90 there.
            efEntries.Add(AFEVENT_FRAME_DURATION, new NumberPrimitive(eventFrame.Duration.ToTimeSpan().TotalHours));
            efEntries.Add(AFEVENT_FRAME_STARTTIME, new DatetimePrimitive(eventFrame.StartTime));
            efEntries.Add(AFEVENT_FRAME_ENDTIME, new DatetimePrimitive(eventFrame.EndTime));
            efEntries.Add(AFEVENT_FRAME_LOCKED, new BooleanPrimitive(eventFrame.IsLocked));
            efEntries.Add(AFEVENT_FRAME_IS_ACKNOWLDEGED, new BooleanPrimitive(eventFrame.IsAcknowledged));
            efEntries.Add(AFEVENT_FRAME_ACKNOWLEDGED_BY, new StringPrimitive(eventFrame.AcknowledgedBy));
            efEntries.Add(AFEVENT_FRAME_ACKNOWLEDGED_DATE, new DatetimePrimitive(eventFrame.AcknowledgedDate));
            efEntries.Add(AFEVENT_FRAME_SEVERITY, new StringPrimitive(eventFrame.Severity.ToString()));
            efEntries.Add(AFEVENT_FRAME_TEMPLATE, new StringPrimitive(Convert.ToString(eventFrame.Template)));
            efEntries.Add(AFEVENT_FRAME_PATH, new StringPrimitive(eventFrame.GetPath()));
            efEntries.Add(AFEVENT_FRAME_CUSTOM_ATTRIBUTES, new InfoTablePrimitive(customAttributesTable));
            efEntries.Add(AFEVENT_FRAME_ENUMSET , new InfoTablePrimitive(enumSetTable));
            efEntries.Add(AFEVENT_FRAME_COMMENTS, new InfoTablePrimitive(commentsTable));


            t.addRow(efEntries);

            return t;

        }//GetAFEventFrameDetails

        // Lists every event frame in the database whose time span overlaps the given range, one
        // summary row each.
        [QuararexServiceDefinition(name = "GetAFEventFrames", description = "Get OSIPI AFEventFrames")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFEventFrame" })]
        public InfoTable GetAFEventFrames([QuararexServiceParameter(name = "database", description = "Database name in AF.", baseType = "STRING")] String database
                                , [QuararexServiceParameter(name = "startTime", description = "", baseType = "DATETIME")] DateTime startTime
                                , [QuararexServiceParameter(name = "endTime", description = "", baseType = "DATETIME")] DateTime endTime)
        {
            AFDatabase AFdb = _piSystem.Databases[database];

            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFEventFrame"));

            string nameFilter = "*";


            // Overlapped mode returns every frame whose span intersects startTime..endTime, not
            // only frames wholly inside it. The '*' query and name filter match every frame.
            using (AFEventFrameSearch afEFsearch = new AFEventFrameSearch(AFdb, "*", AFSearchMode.Overlapped, new AFTime(startTime), new AFTime(endTime), nameFilter))
            {

                // set a cache timeout so that multiple search calls within that time period will only search once
                afEFsearch.CacheTimeout = TimeSpan.FromMinutes(10);

                // search for events triggered by the FindEventFrames call
                IEnumerable<AFEventFrame> foundEF = afEFsearch.FindEventFrames(0, true, 0);

                foreach (AFEventFrame eventFrame in foundEF)
                {
                    string reason = string.Empty;
                    string changeHistory = string.Empty;
                    string comment = string.Empty;
                    bool locked = false;

                    if (eventFrame.Attributes != null)
                    {
                        if (eventFrame.Attributes["Reason"] != null)
                            reason = eventFrame.Attributes["Reason"].GetValue().ToString();

                        if (eventFrame.Attributes["Change History"] != null)
                            changeHistory = eventFrame.Attributes["Change History"].GetValue().ToString();

                        if (eventFrame.Attributes["Comment"] != null)
                            comment = eventFrame.Attributes["Comment"].GetValue().ToString();

                        if (eventFrame.Attributes["Locked"] != null)
                            locked = (bool)eventFrame.Attributes["Locked"].GetValue().Value;

                    }
                    
                    ValueCollection efEntries = new ValueCollection();

                    efEntries.Add(AFEVENT_FRAME_NAME, new StringPrimitive(eventFrame.Name));
                    efEntries.Add(AFEVENT_FRAME_TYPE, new StringPrimitive(eventFrame.Type.ToString()));
                    efEntries.Add(AFEVENT_FRAME_UNIQUEID, new StringPrimitive(eventFrame.UniqueID));
                    // Duration here is TotalMinutes: a frame lasting 2 h 15 min gives 135.
                    efEntries.Add(AFEVENT_FRAME_DURATION, new NumberPrimitive(eventFrame.Duration.ToTimeSpan().TotalMinutes));
                    efEntries.Add(AFEVENT_FRAME_STARTTIME, new DatetimePrimitive(eventFrame.StartTime));
                    efEntries.Add(AFEVENT_FRAME_ENDTIME, new DatetimePrimitive(eventFrame.EndTime));
                    efEntries.Add(AFEVENT_FRAME_SEVERITY, new StringPrimitive(eventFrame.Severity.ToString()));
                    efEntries.Add(AFEVENT_FRAME_TEMPLATE, new StringPrimitive(Convert.ToString(eventFrame.Template)));

                    t.addRow(efEntries);
                }
            }

            return t;
        }

        // Applies one OSIPI.AFEventFrameDetails row back to AF. It updates annotation texts, the
        // Reason value, attribute descriptions and values of attributes not backed by PI points,
        // then checks the database in. It returns an OSIPI.AFEventChangeHistory table listing each
        // value change.
        [QuararexServiceDefinition(name = "UpdateAFEventFrame", description = "Update OSIPI AFEventFrameDetails")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE")]
        public InfoTable UpdateAFEventFrame([QuararexServiceParameter(name = "afEventFrameInfotable", description = "Database name in AF.", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFEventFrameDetails" })] InfoTable afEventFrameInfotable)
        {
            try
            {
                InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFEventChangeHistory"));

                // Only the first row of the input table is read; any extra rows are ignored.
                ValueCollection vc = afEventFrameInfotable.getFirstRow();

                string name = vc.getStringValue(AFEVENT_FRAME_NAME);
                string type = vc.getStringValue(AFEVENT_FRAME_TYPE);
                // A malformed uniqueId throws a FormatException, which the catch below wraps.
                Guid uniqueID = new Guid(vc.getStringValue(AFEVENT_FRAME_UNIQUEID));
                string template = vc.getStringValue(AFEVENT_FRAME_TEMPLATE);
                string path = vc.getStringValue(AFEVENT_FRAME_PATH);
                string reason = vc.getStringValue(AFEVENT_FRAME_REASON);
                InfoTable comments = (InfoTable)vc.getValue(AFEVENT_FRAME_COMMENTS);
                bool isAck = (bool)vc.getValue(AFEVENT_FRAME_IS_ACKNOWLDEGED);
                string ackby = vc.getStringValue(AFEVENT_FRAME_ACKNOWLEDGED_BY);
                InfoTable changes = (InfoTable)vc.getValue(AFEVENT_FRAME_CUSTOM_ATTRIBUTES); 

                OSIsoft.AF.EventFrame.AFEventFrame eventFrame = OSIsoft.AF.EventFrame.AFEventFrame.FindEventFrame(_piSystem, uniqueID);

                AFAttributeTrait reasonTrait = OSIsoft.AF.Asset.AFAttributeTrait.FindAttributeTrait("Reason");
                // The Reason attribute is found by trait, the same way GetAFEventFrameDetails
                // finds it.
                OSIsoft.AF.Asset.AFAttribute reason_attr = eventFrame.GetAttributeByTrait(reasonTrait);
                
                IList<AFAnnotation> annotations = eventFrame.GetAnnotations();
                // Comment rows are matched to annotations by ID text. An annotation is changed
                // only when its text differs, and comment rows with unknown IDs are ignored.
                if (annotations != null && comments != null)
                {
                    for (int i = 0; i < comments.getRowCount(); i++)
                    {
                        ValueCollection comment = comments.getRow(i);
                        string id = comment.getStringValue(AF_COMMENTS_ID);
                        string value = comment.getStringValue(AF_COMMENTS_VALUE);
                        foreach (AFAnnotation annotation in annotations)
                        {
                            if (annotation.ID.ToString() == id && annotation.Value.ToString() != value)
                            {
                                annotation.Value = value;
                                // Each changed annotation is saved right away with its own Save
                                // call.
                                annotation.Save();
                            }
                        }
                    }
                }

                if (reason_attr != null)
                {
                    string old_eventReason = reason_attr.GetValue().ToString();
                    // A null reason from the input leaves the attribute unchanged. A changed
                    // reason is written and logged as 'Old Value: X New Value: Y ', for example
                    // 'Old Value: Leak New Value: Spill '.
                    if (old_eventReason != reason && reason != null)
                    {
                        reason_attr.SetValue(new AFValue(reason));
                        
                        string changeDesc = "Old Value: " + old_eventReason + " New Value: " + reason + " ";
                        ValueCollection row = new ValueCollection();
                        row.Add(AFEVENT_FRAME_CHANGE_HISTORY_NAME, new StringPrimitive(eventFrame.Name));
                        row.Add(AFEVENT_FRAME_CHANGE_HISTORY_ATTR_NAME, new StringPrimitive(reason_attr.Name));
                        row.Add(AFEVENT_FRAME_CHANGE_HISTORY_CHANGES, new StringPrimitive(changeDesc));
                        t.addRow(row);
                    }

                }
                if (changes != null)
                {
                    // Every frame attribute is compared with every input row. A row applies only
                    // when its name equals the attribute's name.
                    foreach (var attr in eventFrame.Attributes)
                    {
                        string attrChanged = "";
                        for (int attrIndex = 0; attrIndex < changes.getRowCount(); attrIndex++)
                        {
                            
                            ValueCollection attrTableRow = changes.getRow(attrIndex);
                            string attrName = attrTableRow.getStringValue(AFATTRIBUTE_NAME);
                            string description = attrTableRow.getStringValue(AFATTRIBUTE_DESCRIPTION);
                            string category = attrTableRow.getStringValue(AFATTRIBUTE_CATEGORY);
                            string valueType = attrTableRow.getStringValue(AFATTRIBUTE_TYPE);
                            string uom = attrTableRow.getStringValue(AFATTRIBUTE_UOM);
                            string valueString = attrTableRow.getStringValue(AFATTRIBUTE_VALUE);


                            AFValue attrvalue = attr.GetValue();
                            string attrValue = string.Empty; 
                            // A bad or null current value counts as an empty string. Any non-null
                            // input value is therefore seen as a change for that attribute.
                            if (attrvalue.IsGood && attrvalue.Value != null)
                            {
                                string attrType = string.Empty;
                                if (attrvalue != null)
                                    attrValue = attrvalue.Value.ToString();
                            }
                            if (attrName == attr.Name)
                            {
                                // Descriptions are copied whenever they differ, including the
                                // reason attribute's. The CheckIn at the end commits these edits.
                                if (description != attr.Description)
                                {
                                    attr.Description = description;
                                }

                                if (reason_attr != null && reason_attr.Name == attrName)
                                {
                                    // The reason attribute's value was handled above. Its row
                                    // stops here, after the description update.
                                    continue;
                                }
                                else if (attr.PIPoint == null && valueString != null && valueString != attrValue) 
                                {
                                    
                                    // Only attributes without a PI point reference are written;
                                    // PI-point-backed attributes keep their value. The new value
                                    // is stored as a string AFValue.
                                    attr.SetValue(new AFValue(valueString));

                                    // attrChanged persists across input rows for the same
                                    // attribute. If two rows name the same attribute, the second
                                    // history text includes the first.
                                    attrChanged += "Old Value: " + attrValue + " New Value: " + valueString + " ";
                                    // A history row is added only when reading the value back
                                    // shows it differs from the old one.
                                    if (attr.GetValue().Value.ToString() != attrValue)
                                    {
                                        ValueCollection row = new ValueCollection();
                                        row.Add(AFEVENT_FRAME_CHANGE_HISTORY_NAME, new StringPrimitive(eventFrame.Name));
                                        row.Add(AFEVENT_FRAME_CHANGE_HISTORY_ATTR_NAME, new StringPrimitive(attr.Name));
                                        row.Add(AFEVENT_FRAME_CHANGE_HISTORY_CHANGES, new StringPrimitive(attrChanged));
                                        t.addRow(row);
                                    }
                                }
                            }
                        }
                    }
                }

                // CheckIn commits the changes made through this session to the frame's AF
                // database.
                eventFrame.Database.CheckIn();

                return t;

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in UpdateAFEventFrame", e);
                throw new GenericHTTPException("Error in UpdateAFEventFrame", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
        }//UpdateAFEventFrame

        #endregion //EventFrame Services

        #region Attribute Update Service
        // Updates attributes of one element from OSIPI.AFAttributes rows: description, default
        // UOM, .NET type and, where possible, the value. It returns one
        // OSIPI.UpdateAFAttributeResult row per input row that named an existing attribute.
        [QuararexServiceDefinition(name = "UpdateAFAttributes", description = "Update OSIPI AFAttribute")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE")]
        public InfoTable UpdateAFAttributes([QuararexServiceParameter(name = "afAttributeInfoTable", description = "Database name in AF.", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFAttributes" })] InfoTable afAttributeInfoTable,
                                            [QuararexServiceParameter(name = "uniqueID", description = "AFElement guid", baseType = "STRING")] String uniqueID)
        {
            try
            {
                Guid guidTemp = new Guid(uniqueID);
                // The element is found by GUID across the whole PISystem. A malformed id throws a
                // FormatException before any change is made.
                OSIsoft.AF.Asset.AFElement elem = OSIsoft.AF.Asset.AFElement.FindElement(_piSystem, guidTemp);

                InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.UpdateAFAttributeResult"));
                ValueCollection infoTableResult = new ValueCollection();
                string notUpdatedMessage = "Attribute comes form attributes template, only value could have been changed";


                if (elem.Attributes != null)
                {
                    for (int i = 0; i < afAttributeInfoTable.getRowCount(); i++)
                    {
                        ValueCollection vc = afAttributeInfoTable.getRow(i);
                        infoTableResult = new ValueCollection();

                        string name = vc.getStringValue(AFATTRIBUTE_NAME);
                        string description = vc.getStringValue(AFATTRIBUTE_DESCRIPTION);
                        string category = vc.getStringValue(AFATTRIBUTE_CATEGORY);
                        string valueType = vc.getStringValue(AFATTRIBUTE_TYPE);
                        string uom = vc.getStringValue(AFATTRIBUTE_UOM);
                        string valueString = vc.getStringValue(AFATTRIBUTE_VALUE);

                        string attrDescriptionCategory = description + category + valueType + uom;

                        OSIsoft.AF.UnitsOfMeasure.UOM uomResult = null;

                        foreach (OSIsoft.AF.Asset.AFAttribute attr in elem.Attributes)
                        {
                            // Only the first attribute with the row's name is updated before the
                            // inner loop breaks. A row naming no attribute adds no result row, so
                            // result rows need not line up with input rows.
                            if (attr.Name == name)
                            {
                                attr.Description = description;
                                // The UOM is looked up by name in the PISystem's UOM database and
                                // assigned before the type switch runs.
                                attr.DefaultUOM = _piSystem.UOMDatabase.UOMs[uom];
                                // Type names map to .NET types as follows. Boolean, Byte, Guid and
                                // the integer names become 'System.' plus the name; 'Int32'
                                // becomes System.Int32. 'Float16', 'Float32' and 'Single' become
                                // System.Single; 'Float64' and 'Double' become System.Double;
                                // 'DateTime' and 'Timestamp' become System.DateTime. Any other
                                // name, 'String' included, logs a warning and keeps the current
                                // type.
                                switch (valueType)
                                {
                                    case "Boolean":
                                    case "Byte":
                                    case "Guid":
                                    case "Int16":
                                    case "Int32":
                                    case "Int64":
                                        {
                                            attr.Type = Type.GetType("System." + valueType);
                                            break;
                                        }
                                    case "Float16":
                                    case "Float32":
                                    case "Single":
                                        {
                                            attr.Type = Type.GetType("System.Single");
                                            break;
                                        }
                                    case "Float64":
                                    case "Double":
                                        {
                                            attr.Type = Type.GetType("System.Double");
                                            break;
                                        }
                                    case "DateTime":
                                    case "Timestamp":
                                        {
                                            attr.Type = Type.GetType("System.DateTime");
                                            break;
                                        }
                                    default:
                                        {
                                            LoggerFactory.Log(_logger, TraceEventType.Warning, "Not supported value type \"" + valueType + "\" while executing UpdateAFAttributes");
                                            break;
                                        }
                                }
                                // A value is written only for attributes without a PI point.
                                // Others report Success false with a message about the PI tag
                                // reference.
                                if (attr.PIPoint == null)
                                { 
                                    attr.SetValue(new AFValue(valueString));
                                    infoTableResult.SetBooleanValue("Success", true);
                                    infoTableResult.SetStringValue("Message", "Success");
                                    t.addRow(infoTableResult);
                                }
                                else
                                {
                                    infoTableResult.SetBooleanValue("Success", false);
                                    infoTableResult.SetStringValue("Message", "Could not edit value due to pi tag reference");
                                    t.addRow(infoTableResult);
                                }
                                // The check-in runs once per updated row, committing description,
                                // UOM, type and value before the next row.
                                elem.Database.CheckIn();
                                break;
                            }
                        }
                    }
                }

                return t;


            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in UpdateAFAttribute", e);
                throw new GenericHTTPException("Error in UpdateAFAttribute", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
        }//UpdateAFAttributes

        // Returns true as soon as an input row names an element attribute whose name also appears
        // among the element template's attribute templates. It returns false for an empty table,
        // an element with no template, or no match. Example: with template attributes {Temp} and
        // element attributes {Temp, Note}, a row 'Temp' gives true and 'Note' gives false.
        [QuararexServiceDefinition(name = "CheckIFAttributeHasTemplate", description = "Checking if Attribute has template")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "BOOLEAN")]
        public Boolean CheckIFAttributeHasTemplate([QuararexServiceParameter(name = "afAttributeInfoTable", description = "Database name in AF.", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFAttributes" })] InfoTable afAttributeInfoTable,
                                            [QuararexServiceParameter(name = "uniqueID", description = "AFElement guid", baseType = "STRING")] String uniqueID)
        {
            try
            {
                Guid guidTemp = new Guid(uniqueID);
                OSIsoft.AF.Asset.AFElement elem = OSIsoft.AF.Asset.AFElement.FindElement(_piSystem, guidTemp);


                if (elem.Attributes != null)
                {
                    for (int i = 0; i < afAttributeInfoTable.getRowCount(); i++)
                    {
                        ValueCollection vc = afAttributeInfoTable.getRow(i);

                        string name = vc.getStringValue(AFATTRIBUTE_NAME);
                        foreach (OSIsoft.AF.Asset.AFAttribute attr in elem.Attributes)
                        {
                            if (elem.Template != null && elem.Template.AttributeTemplates != null)
                            {
                                foreach (OSIsoft.AF.Asset.AFAttributeTemplate attrTemplate in elem.Template.AttributeTemplates)
                                {
                                    if ((attrTemplate.Name == attr.Name) && (attrTemplate.Name == name))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in UpdateAFAttribute", e);
                throw new GenericHTTPException("Error in UpdateAFAttribute", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
        }//CheckIFAttributeHasTemplate

        // Writes one value to every attribute of the element whose name, with non-alphanumerics
        // removed, equals attrNameSanitized. The value text is parsed according to each
        // attribute's type, then the database is checked in.
        [QuararexServiceDefinition(name = "UpdateAFAttributeValue", description = "Update OSIPI AFAttribute value")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "NOTHING")]
        public void UpdateAFAttributeValue([QuararexServiceParameter(name = "uniqueID", description = "AFElement guid", baseType = "STRING")] String uniqueID,
            [QuararexServiceParameter(name = "attrNameSanitized", description = "AFAttribute name sanitized", baseType = "STRING")] String attrNameSanitized,
            [QuararexServiceParameter(name = "attrValue", description = "AFElement guid", baseType = "STRING")] String attrValue)
        {
            try
            {
                Guid guidTemp = new Guid(uniqueID);
                var elem = OSIsoft.AF.Asset.AFElement.FindElement(_piSystem, guidTemp);

                if (elem.Attributes != null)
                {
                    foreach (OSIsoft.AF.Asset.AFAttribute attr in elem.Attributes)
                    {
                        // Characters other than ASCII letters and digits are removed before
                        // comparing: 'Flow Rate (m3/h)' becomes 'FlowRatem3h'. The loop does not
                        // stop at the first match, so every attribute whose stripped name matches
                        // is written.
                        var sanitizedName = System.Text.RegularExpressions.Regex.Replace(attr.Name, "[^a-zA-Z0-9]", "");
                        if (sanitizedName == attrNameSanitized)
                        {
                            // Parsing follows the attribute's .NET type. Single uses the invariant
                            // culture, so '1.5' gives 1.5f. The integer types parse as Int64 in
                            // the current culture, so '42' gives 42L. All other types, Double
                            // included, receive the raw string.
                            switch (attr.Type.Name)
                            {
                                case "Single":
                                    attr.SetValue(new AFValue(float.Parse(attrValue, System.Globalization.CultureInfo.InvariantCulture)));
                                    break;
                                case "Int16":
                                case "Int32":
                                case "Int64":
                                    attr.SetValue(new AFValue(Int64.Parse(attrValue)));
                                    break;
                                default:
                                    attr.SetValue(new AFValue(attrValue));
                                    break;
                            }

                        }
                    }

                    // One check-in runs after the loop, even if no attribute matched.
                    elem.Database.CheckIn();
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in UpdateAFAttributeValue", e);
                throw new GenericHTTPException("Error in UpdateAFAttributeValue", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
        }//UpdateAFAttributeValue

        // Lists the name of every unit in the PISystem's UOM database, one GenericStringList row
        // each. UpdateAFAttributes and CreateAttributeFromPIPoint look units up by these names.
        [QuararexServiceDefinition(name = "GetDefaultUoMs", description = "Update OSIPI AFAttribute")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "GenericStringList" })]
        public InfoTable GetDefaultUoMs()
        {
            try
            {
                InfoTable t = new InfoTable(getDataShapeDefinition("GenericStringList"));
                foreach (var uomItem in _piSystem.UOMDatabase.UOMs)
                {
                    String name = uomItem.Name;
                    ValueCollection collection = new ValueCollection();
                    collection.SetStringValue("item", name);
                    t.addRow(collection);
                }

                return t;

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetDefaultUoMs", e);
                throw new GenericHTTPException("Error in GetDefaultUoMs", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

        }//GetDefaultUoMs

        #endregion //Attribute Update Service

        #region Subscription Services

        #region AF attributes 

        // Appends element rows to the AF subscription table, saves it and rebuilds the AF data
        // pipe. From then on, every attribute of each listed element raises UpdatedAttributeValue
        // when it changes.
        [QuararexServiceDefinition(name = "AddElementsForSubscription", description = "Add elements and attributes to subscribe to", isLocalOnly = false, aspects = new string[] { "dataShape:OSIPI.AFElementsForSubscription" })]
        [return: QuararexServiceResult(name = "result", baseType = "NOTHING", description = "")]
        public void AddElementsForSubscription([QuararexServiceParameter(name = "items", baseType = "INFOTABLE", description = "", aspects = new string[] { "dataShape:OSIPI.AFElementsForSubscription" })] InfoTable items)
        {
            // A null table is handled the same way as an empty one.
            if (items == null || items.getRowCount() == 0)
            {
                // don't need to do anything if passed an empty table
                return;
            }

            try
            {
                ConfigurationTable OSIElements = _OSIConfig.OSIElementAttributeConfigTable;
                foreach (ValueCollection item in (List<ValueCollection>)items.getRows())
                {
                    // Rows are appended as given, with no check for duplicates or for whether the
                    // element exists. Unknown elements are skipped later when the pipe is built.
                    OSIElements.addRow(item);
                }
                // The table is saved before the pipe is rebuilt. A rebuild failure is only logged,
                // so the saved rows are kept.
                _OSIConfig.Save();
                ConfigureOSIElementSubscriptions();
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in AddElementsForSubscription", e);
                throw new GenericHTTPException("Error in AddElementsForSubscription", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
        }

        #endregion //AF attributes 

        #region PI Points
        // Adds PI point rows to the configuration, defines a property for each, sets its current
        // value, saves and rebuilds the PI pipe. The whole sequence runs under _configLock.
        [QuararexServiceDefinition(name = "AddPIPointsForSubscription", description = "Add PIPoints for scan for subscription", isLocalOnly = false, aspects = new string[] { "dataShape:OSIPI.PIPointItems" })]
        [return: QuararexServiceResult(name = "result", baseType = "NOTHING", description = "")]
        public void AddPIPointsForSubscription([QuararexServiceParameter(name = "items", baseType = "INFOTABLE", description = "", aspects = new string[] { "dataShape:OSIPI.PIPointItems" })] InfoTable items)
        {
            if (items == null || items.getRowCount() == 0)
            {
                // don't need to do anything if passed an empty table
                return;
            }

            try
            {
                // _configLock serializes this method with RemovePIPointsFromSubscription, which
                // rewrites the same table.
                lock (_configLock)
                {
                    ConfigurationTable OSIPointCfgTbl = _OSIConfig.OSIPIPointConfigTable;

                    foreach (ValueCollection item in (List<ValueCollection>)items.getRows())
                    {
                        // Each row is validated just before it is appended. A bad row stops the
                        // loop with the earlier rows already in the in-memory table, and Save is
                        // not reached.
                        ValidateItem(item);
                        OSIPointCfgTbl.addRow(item);
                    }

                    // Properties must be defined from the new rows before their current values are
                    // read, because the value step looks up each property definition by name.
                    AddItemsToPropertyCollection(items);
                    InitializeCurrentValueOfPropertyCollection(items);

                    _OSIConfig.Save();

                    // The PI pipe is rebuilt from the whole saved table, not only the new rows.
                    ConfigureOSIPIPointSubscriptions();
                }
            }
            catch (GenericHTTPException e)
            {
                // Validation errors pass through with their own message; any other exception is
                // logged and wrapped below.
                throw e;
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in AddPIPointsForSubscription", e);
                throw new GenericHTTPException("Error in AddPIPointsForSubscription", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
        }

        // Removes PI point properties by name. A name bound on the server is removed only with
        // forceRemove; otherwise it is kept and reported. Removals touch the subscription,
        // property value, property definition and saved configuration, and the PI pipe is then
        // rebuilt.
        [QuararexServiceDefinition(name = "RemovePIPointsFromSubscription", description = "Remove PIPoints from client", isLocalOnly = false, aspects = new string[] { "dataShape:OSIPI.PIPointItems" })]
        [return: QuararexServiceResult(name = "result", baseType = "NOTHING", description = "")]
        public void RemovePIPointsFromSubscription([QuararexServiceParameter(name = "items", baseType = "INFOTABLE", description = "", aspects = new string[] { "dataShape:OSIPI.PIPointItems" })] InfoTable items, [QuararexServiceParameter(name = "forceRemove", baseType = "BOOLEAN", description = "Set to true to force the removal even if the items are bound to properties on the server.")] bool forceRemove)
        {
            // sb collects bound names that were kept, and the error is raised only after the other
            // removals are done. Example with A bound, B unbound and forceRemove false: B is
            // removed and saved, then the call fails naming A.
            StringBuilder sb = new StringBuilder();
            try
            {
                List<string> toBeRemoved = new List<string>();
                // A null items table makes getRows fail, and the catch below wraps that as an
                // internal error.
                foreach (ValueCollection vc in (List<ValueCollection>)items.getRows())
                {
                    string name = vc.getStringValue("name");
                    // Rows with an empty or missing name are ignored.
                    if (!string.IsNullOrEmpty(name))
                    {
                        //Check if the subscribed property is bound on the server.  If so, only remove it from the collection if the removal is forced. 
                        if (_subscribedProperties.hasSubscription(name))
                        {
                            if (forceRemove)
                            {
                                toBeRemoved.Add(name);
                            }
                            else
                            {
                                // Kept names are joined with ', ', giving for example 'A, C'.
                                if (sb.Length > 0) sb.Append(", ");
                                sb.Append(name);
                            }
                        }
                        else
                        {
                            toBeRemoved.Add(name);
                        }
                    }
                }

                //Loop to make the removals in the quararex collections
                foreach (string s in toBeRemoved)
                {
                    // Removal clears the platform subscription first, then the stored property
                    // value, then the property definition from the thing shape.
                    _subscribedProperties.removeSubscription(s);
                    _properties.removeEntity(s);
                    this.getThingShape().getPropertyDefinitions().removeEntity(s);
                }

                //Loop to remove the items from the saved configuration
                if (toBeRemoved.Count > 0)
                {
                    lock (_configLock)
                    {
                        // The rewrite works on a copy: cloneStructure gives an empty table with
                        // the same columns, rows not being removed are copied across, and the new
                        // table then replaces the old one and is saved.
                        ConfigurationTable existingConfig = _OSIConfig.OSIPIPointConfigTable;

                        //clone the structure without the values
                        ConfigurationTable newConfig = _OSIConfig.OSIPIPointConfigTable.cloneStructure();

                        //Populate the new config table with the values from the old table except for the ones that have been removed. 
                        foreach (ValueCollection vc in (List<ValueCollection>)existingConfig.getRows())
                        {
                            string name = vc.getStringValue("name");
                            // Names are matched exactly and case-sensitively against the list
                            // built above.
                            if (!toBeRemoved.Contains(name))
                            {
                                newConfig.addRow(vc);
                            }
                        }

                        _OSIConfig.OSIPIPointConfigTable = newConfig;
                        _OSIConfig.Save();
                    }
                }

                // The PI pipe is rebuilt even when nothing was removed.
                ConfigureOSIPIPointSubscriptions();
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in RemovePIPointsFromSubscription", e);
                throw new GenericHTTPException("Error in RemovePIPointsFromSubscription", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            // This check sits outside the try, so its exception is neither logged nor rewrapped by
            // the catch above.
            if (sb.Length > 0)
            {
                throw new GenericHTTPException(string.Format("The following item(s) are bound and could not be removed:  [{0}].  Either unbind these items or use the forceRemove option.", sb.ToString()), RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
            }
        }

        // Projects the saved PI point configuration onto the four OSIPI.PIPointItems columns:
        // name, BaseType, Source and SourceType.
        [QuararexServiceDefinition(name = "BrowseSubscribedPIPoints", description = "Get subscribed Points")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.PIPointItems" })]
        public InfoTable BrowseSubscribedPIPoints()
        {
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.PIPointItems"));

            try
            {
                //The logic here is to create an infotable to represent the items in the OSIPiPointConfigInfotable.  The issue
                //is that the Config Infotable is larger than is desired due to the config extensions the table includes. 
                foreach (ValueCollection row in (List<ValueCollection>)_OSIConfig.OSIPIPointConfigTable.getRows())
                {
                    ValueCollection entries = new ValueCollection();

                    entries.SetStringValue("name", row.getStringValue("name"));
                    entries.SetStringValue("BaseType", row.getStringValue("BaseType"));
                    entries.SetStringValue("Source", row.getStringValue("Source"));
                    entries.SetStringValue("SourceType", row.getStringValue("SourceType"));
                    t.addRow(entries);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in BrowseSubscribedPIPoints", e);
                throw new GenericHTTPException("Error in BrowseSubscribedPIPoints", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return t;
        }

        // Throws a GenericHTTPException with internal-error status for the first problem it finds.
        // The checks run in a fixed order: name, Source, BaseType, SourceType.
        private void ValidateItem(ValueCollection item)
        {
            if (item.ContainsKey("name"))
            {
                string name = item.getStringValue("name");
                // The name is checked only against properties already defined, not against other
                // rows of the same request.
                if (_properties.ContainsKey(name))
                {
                    throw new GenericHTTPException(string.Format("The name [{0}] already exists.", name), RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
                }
            }
            else
            {
                throw new GenericHTTPException("The name must be supplied.", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
            }

            if (!item.ContainsKey("Source"))
            {
                throw new GenericHTTPException("The source must be supplied.", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
            }

            if (item.ContainsKey("BaseType"))
            {
                string baseTypeString = item.getStringValue("BaseType");
                // A null result from valueOf is rejected as an invalid base type.
                BaseTypes baseType = BaseTypes.valueOf(baseTypeString);
                if (baseType == null)
                {
                    throw new GenericHTTPException(string.Format("The base type [{0}] is invalid.", baseTypeString), RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
                }
            }
            else
            {
                throw new GenericHTTPException("The base type must be supplied.", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
            }

            if (item.ContainsKey("SourceType"))
            {
                string sourceType = item.getStringValue("SourceType");
                try
                {
                    // Type.GetType with throwOnError true needs a name it can resolve.
                    // 'System.Double' passes, while 'Double' fails and becomes the
                    // invalid-source-type error.
                    Type pointType = Type.GetType(sourceType, true);
                }
                catch
                {
                    throw new GenericHTTPException(string.Format("The source type [{0}] is invalid.", sourceType), RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
                }
            }
            else
            {
                throw new GenericHTTPException("The source type must be supplied.", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR);
            }
        }

        // Finds PI points by name pattern and returns name, type, id, descriptors and creation
        // date for each.
        [QuararexServiceDefinition(name = "GetPIPoints", description = "Get OSIPI Points")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.PIPoints" })]
        public InfoTable GetPIPoints([QuararexServiceParameter(name = "query", description = "query string to search for tags. A wildcard will appended if not included.", baseType = "STRING")] string query, [QuararexServiceParameter(name = "loadAttributes", description = "Indicate whether to load attributes or not.", baseType = "BOOLEAN")] bool loadAttributes)
        {
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.PIPoints"));

            try
            {
                // A query without '*' gets one appended, so 'SINUSOID' becomes 'SINUSOID*'. A null
                // query becomes '*', because null + "*" is "*" in C#.
                if (query == null || query.IndexOf("*") == -1)
                    query += "*";

                var matchingPoints = PIPoint.FindPIPoints(_piServer, query, true, null);
                if (matchingPoints == null)
                {
                    return t;
                }

                // The matches are wrapped in a PIPointList so the five attributes load in one bulk
                // call instead of one call per point.
                PIPointList attPoints = new PIPointList(matchingPoints);

                string[] attributes = new string[] { "pointtype", "pointid", "descriptor", "exdesc", "creationdate" };
                attPoints.LoadAttributes(attributes);

                // loop through each user and attribute to retrieve
                foreach (PIPoint att in attPoints)
                {
                    ValueCollection entries = new ValueCollection();
                    entries.SetStringValue(POINT_NAME, att.Name);
                    entries.SetStringValue(POINT_TYPE, att.PointType);
                    entries.SetStringValue(POINT_ID, att.ID);
                    entries.SetStringValue(POINT_EXTENTED_DESCRIPTOR, att.GetAttribute("exdesc"));
                    entries.SetStringValue(POINT_DESCRIPTOR, att.GetAttribute("descriptor"));
                    // creationdate is read through GetAttribute and stored in a DATETIME cell.
                    entries.SetDateTimeValue(POINT_CREATE_DATE, att.GetAttribute("creationdate"));
                    t.addRow(entries);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetPIPoints", e);
                throw new GenericHTTPException("Error in GetPIPoints", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return t;
        }

        // Creates a PI point only when no point of that name exists. It returns a one-row
        // OSIPI.PIPoints table for a new point and an empty table otherwise.
        [QuararexServiceDefinition(name = "CreatePIPoint", description = "Get OSIPI Points")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.PIPoints" })]
        public InfoTable CreatePIPoint([QuararexServiceParameter(name = "pointName", description = "query string to search for tags. A wildcard will appended if not included.", baseType = "STRING")] string pointName, [QuararexServiceParameter(name = "piPointType", description = "A valid point type from PIPointType property enumeration", baseType = "STRING")] string piPointType)
        {
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.PIPoints"));

            try
            {
                PIPoint pt;
                // An existing point is left unchanged, and the result table comes back empty.
                if (!PIPoint.TryFindPIPoint(_piServer, pointName, out pt))
                {
                    var attributes = new Dictionary<string, object>();
                    // New points are of the 'classic' class with a fixed descriptor. pointtype
                    // comes straight from the caller, for example 'Float32' from the PIPointType
                    // list.
                    attributes.Add(PICommonPointAttributes.PointClassName, "classic");
                    attributes.Add("descriptor", "Quararex created point");
                    attributes.Add("pointtype", piPointType);

                    pt = _piServer.CreatePIPoint(pointName, attributes);
                    ValueCollection entries = new ValueCollection();

                    // Attributes are loaded after creation, so the returned row shows what the
                    // server stored, including the id and creation date it assigned.
                    pt.LoadAttributes(new string[] { "pointtype", "pointid", "descriptor", "exdesc", "creationdate" });

                    entries.SetStringValue(POINT_NAME, pt.Name);
                    entries.SetStringValue(POINT_TYPE, pt.GetAttribute("pointtype"));
                    entries.SetStringValue(POINT_ID, pt.GetAttribute("pointid"));
                    entries.SetStringValue(POINT_EXTENTED_DESCRIPTOR, pt.GetAttribute("exdesc"));
                    entries.SetStringValue(POINT_DESCRIPTOR, pt.GetAttribute("descriptor"));
                    entries.SetDateTimeValue(POINT_CREATE_DATE, pt.GetAttribute("creationdate"));
                    t.addRow(entries);

                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in CreatePIPoint", e);
                throw new GenericHTTPException("Error in CreatePIPoint", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return t;
        }

        // Adds a new attribute to the element and binds it to a PI point through the PI Point data
        // reference, then checks the database in.
        [QuararexServiceDefinition(name = "CreateAttributeFromPIPoint", description = "Create an attribute and tie it to a pipoint")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "NOTHING")]
        public void CreateAttributeFromPIPoint([QuararexServiceParameter(name = "attributeName", description = "attributeName", baseType = "STRING")] string attributeName, [QuararexServiceParameter(name = "ElementUniqueId", description = "The unique ID for the element in AF", baseType = "GUID")] string ElementUniqueId, [QuararexServiceParameter(name = "pointName", description = "query string to search for tags. A wildcard will appended if not included.", baseType = "STRING")] string pointName, [QuararexServiceParameter(name = "uom", description = "uom.", baseType = "STRING")] string uom)
        {
            try
            {
                Guid guidTemp = new Guid(ElementUniqueId);
                OSIsoft.AF.Asset.AFElement elem = OSIsoft.AF.Asset.AFElement.FindElement(_piSystem, guidTemp);

                OSIsoft.AF.Asset.AFAttribute attr = elem.Attributes.Add(attributeName);

                try
                {
                    // An unknown or failing UOM is ignored, leaving the attribute without a
                    // default unit.
                    attr.DefaultUOM = _piSystem.UOMDatabase.UOMs[uom];
                }
                catch (Exception)
                {

                }

                // The PI Point data reference makes the attribute read its values from the PI
                // point named in its config string.
                attr.DataReferencePlugIn = OSIsoft.AF.Asset.AFDataReference.GetPIPointDataReference(_piSystem);

                // The config string uses the %Server% token, which the PI Point data reference
                // resolves to its default server. For point 'T1' the text is
                // \\%Server%\T1;ReadOnly=false.
                attr.ConfigString = "\\\\%Server%\\" + pointName + ";ReadOnly=false";
                // CheckIn commits the new attribute and its settings to the AF database.
                elem.Database.CheckIn();

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in CreateAttributeFromPIPoint", e);
                throw new GenericHTTPException("Error in CreateAttributeFromPIPoint", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
        }

        // Sets one attribute's value with a timestamp of now. The caller passes the value in three
        // forms, and the attribute's type decides which form is used.
        [QuararexServiceDefinition(name = "UpdateAttributeValue", description = "Update an attribute on an element")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "NOTHING")]
        public void UpdateAttributeValue([QuararexServiceParameter(name = "attributeName", description = "attributeName", baseType = "STRING")] string attributeName, [QuararexServiceParameter(name = "ElementUniqueId", description = "The unique ID for the element in AF", baseType = "GUID")] string ElementUniqueId, [QuararexServiceParameter(name = "valueAsString", description = "If attribute is a string value, service takes this value. ", baseType = "STRING")] string valueAsString, [QuararexServiceParameter(name = "valueAsNumber", description = "If attribute is a string value, service takes this value. ", baseType = "NUMBER")] double valueAsNumber, [QuararexServiceParameter(name = "valueAsDate", description = "If attribute is a string value, service takes this value. ", baseType = "DATETIME")] DateTime valueAsDate)
        {
            try
            {
                Guid guidTemp = new Guid(ElementUniqueId);
                OSIsoft.AF.Asset.AFElement elem = OSIsoft.AF.Asset.AFElement.FindElement(_piSystem, guidTemp);
                OSIsoft.AF.Asset.AFAttribute attr = elem.Attributes[attributeName];

                object value = valueAsString;
                // Single or Double take valueAsNumber, and the integer types take it cast to
                // Int64, which truncates toward zero (3.9 becomes 3). DateTime takes valueAsDate.
                // Every other type takes valueAsString.
                if (attr.Type.Name == "Single" || attr.Type.Name == "Double")
                    value = valueAsNumber;
                else if (attr.Type.Name == "Int16" || attr.Type.Name == "Int32" || attr.Type.Name == "Int64")
                    value = (Int64)valueAsNumber;
                else if (attr.Type.Name == "DateTime")
                    value = valueAsDate;

                // The value is timestamped with AFTime.Now, the time of this call.
                OSIsoft.AF.Asset.AFValue newValue = new OSIsoft.AF.Asset.AFValue(value, AFTime.Now);
                attr.SetValue(newValue);

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in UpdateAttributeValue", e);
                throw new GenericHTTPException("Error in UpdateAttributeValue", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }
        }

        [QuararexServiceDefinition(name = "GetCurrentValueByPIPontName", description = "returns the value of the PI Point at the current PI Server time")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "NUMBER")]
        public double GetCurrentValueByPIPontName([QuararexServiceParameter(name = "pointName", description = "point name", baseType = "STRING")] string pointName)
        {
            var pt = PIPoint.FindPIPoint(_piServer, pointName);
            var psv = pt.CurrentValue();

            return Convert.ToDouble(psv.Value);
        }

        // Pivots the history of up to eight points into one OSIPI.MultiPointAFValue row:
        // pointNameN holds the point name and valueN a timestamp/value table. Each input row
        // chooses plot, recorded or interpolated data, and its intervalCountOrNumber is passed as
        // the count for that read.
        [QuararexServiceDefinition(name = "GetDataByCalculationType", description = "Get data for multiple OSIPI points based on the calculation type passed in. ")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.MultiPointAFValue" })]
        public InfoTable GetDataByCalculationType([QuararexServiceParameter(name = "pointList", description = "An infotable of points for datashape OSIPI.PIPointsByCalculation", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.PIPointsByCalculation" })] InfoTable pointList, [QuararexServiceParameter(name = "startDate", description = "start time range", baseType = "DATETIME")] DateTime startDate, [QuararexServiceParameter(name = "endDate", description = "end time range", baseType = "DATETIME")] DateTime endDate)
        {
            InfoTable resultInfotable = new InfoTable(getDataShapeDefinition("OSIPI.MultiPointAFValue"));
            try
            {
                // i numbers the output slots from 1, matching pointName1/value1.
                int i = 1;
                ValueCollection data = new ValueCollection();

                //if there ar epoints process  
                if (pointList != null && pointList.getRowCount() != 0)
                {
                    foreach (ValueCollection item in (List<ValueCollection>)pointList.getRows())
                    {
                        InfoTable tempInfo;

                        // 'PlotValue' and 'RecordedValue' select those reads; any other text,
                        // including empty, gives interpolated values. intervalCountOrNumber is
                        // used as intervals, maximum count or number of values accordingly.
                        if (item.getStringValue("calculationType") == "PlotValue")
                        {
                            tempInfo = GetPlotValuesByPointName(item.getStringValue("pointName"), startDate, endDate, int.Parse(item.getStringValue("intervalCountOrNumber")));
                        }
                        else if (item.getStringValue("calculationType") == "RecordedValue")
                        {
                            tempInfo = GetRecordedValuesByPointName(item.getStringValue("pointName"), startDate, endDate, int.Parse(item.getStringValue("intervalCountOrNumber")));

                        }
                        else
                        {
                            tempInfo = GetInterpolatedValuesByPointName(item.getStringValue("pointName"), startDate, endDate, int.Parse(item.getStringValue("intervalCountOrNumber")));

                        }

                        InfoTable tempInfoDestination = new InfoTable(getDataShapeDefinition("OSIPI.AFValue"));

                        // Each source row is copied into a fresh OSIPI.AFValue table with
                        // timestamp and value only. The state column is dropped, so digital-state
                        // rows keep just their null value.
                        foreach (ValueCollection sourceRow in (List<ValueCollection>)tempInfo.getRows())
                        {
                            ValueCollection destinationRow = new ValueCollection();
                            // The timestamp is read back as text and parsed with RoundtripKind,
                            // which keeps its UTC kind.
                            destinationRow.SetDateTimeValue(HIST_TIME, DateTime.Parse(sourceRow.getStringValue(HIST_TIME), null, System.Globalization.DateTimeStyles.RoundtripKind));
                            destinationRow.SetNumberValue(HIST_VALUE, sourceRow.getStringValue(HIST_VALUE));
                            tempInfoDestination.addRow(destinationRow);
                        }

                        // Labels and tables are stored under numbered keys; the third point, for
                        // example, goes to pointName3 and value3. The shape defines only eight
                        // such pairs.
                        data.SetStringValue(HIST_LABEL + i.ToString(), item.getStringValue("pointName"));
                        data.SetInfoTableValue(HIST_VALUE + i.ToString(), tempInfoDestination);

                        i++;
                    }
                    //make sure all 8 values are set so that the structure is consistent even when there are empty values
                    for (int j = i; j <= 8; j++)
                    {
                        // With three points, slots 4 to 8 each get an empty label and an empty
                        // table.
                        InfoTable infoEmpty = new InfoTable(getDataShapeDefinition("OSIPI.AFValue"));
                        data.SetStringValue(HIST_LABEL + j.ToString(), "");
                        data.SetInfoTableValue(HIST_VALUE + j.ToString(), infoEmpty);
                    }
                }
                else
                {
                    // With no points at all, all eight slots are blank, so the single returned row
                    // always has every column.
                    for (int j = 1; j <= 8; j++)
                    {
                        InfoTable infoEmpty = new InfoTable(getDataShapeDefinition("OSIPI.AFValue"));
                        data.SetStringValue(HIST_LABEL + j.ToString(), "");
                        data.SetInfoTableValue(HIST_VALUE + j.ToString(), infoEmpty);
                    }
                }
                //add the pivot row
                resultInfotable.addRow(data);
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetPlotValuesByElementAttributeName", e);
                throw new GenericHTTPException("Error in GetPlotValuesByElementAttributeName", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return resultInfotable;
        }

        // Resolves the attribute by element GUID and name, then returns the plot values of its PI
        // point. An attribute not backed by a PI point yields the empty table.
        [QuararexServiceDefinition(name = "GetPlotValuesByElementAttributeName", description = "Get PlotValues from OSIPI using AF references")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFValue" })]
        public InfoTable GetPlotValuesByElementAttributeName([QuararexServiceParameter(name = "attributeName", description = "attributeName", baseType = "STRING")] string attributeName, [QuararexServiceParameter(name = "ElementUniqueId", description = "The unique ID for the element in AF", baseType = "GUID")] string ElementUniqueId, [QuararexServiceParameter(name = "startDate", description = "start time range", baseType = "DATETIME")] DateTime startDate, [QuararexServiceParameter(name = "endDate", description = "end time range", baseType = "DATETIME")] DateTime endDate, [QuararexServiceParameter(name = "intervals", description = "The number of intervals to plot over. Typically, this would be the number of horizontal pixels in the trend.", baseType = "INTEGER")] int intervals)
        {
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFValue"));

            try
            {
                Guid guidTemp = new Guid(ElementUniqueId);
                OSIsoft.AF.Asset.AFElement elem = OSIsoft.AF.Asset.AFElement.FindElement(_piSystem, guidTemp);
                OSIsoft.AF.Asset.AFAttribute attr = elem.Attributes[attributeName];

                if (attr.PIPoint != null)
                {
                    t = GetPlotValuesByPointName(attr.PIPoint.Name, startDate, endDate, intervals);
                }

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetPlotValuesByElementAttributeName", e);
                throw new GenericHTTPException("Error in GetPlotValuesByElementAttributeName", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return t;
        }

        // Returns plot values for one PI point over startDate..endDate, one OSIPI.AFValue row per
        // value.
        [QuararexServiceDefinition(name = "GetPlotValuesByPointName", description = "Get PlotValues from OSIPI")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFValue" })]
        public InfoTable GetPlotValuesByPointName([QuararexServiceParameter(name = "pointName", description = "pointName", baseType = "STRING")] string pointName, [QuararexServiceParameter(name = "startDate", description = "start time range", baseType = "DATETIME")] DateTime startDate, [QuararexServiceParameter(name = "endDate", description = "end time range", baseType = "DATETIME")] DateTime endDate, [QuararexServiceParameter(name = "intervals", description = "The number of intervals to plot over. Typically, this would be the number of horizontal pixels in the trend.", baseType = "INTEGER")] int intervals)
        {
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFValue"));

            try
            {
                // FindPIPoint throws when the point does not exist; the catch below wraps that
                // error.
                var pt = PIPoint.FindPIPoint(_piServer, pointName);

                // PlotValues reduces the range to values suited to a trend of the given number of
                // intervals. It can return more than one value per interval, so the row count need
                // not equal intervals.
                var values = pt.PlotValues(new AFTimeRange(new AFTime(startDate), new AFTime(endDate)), intervals);

                foreach (AFValue av in values)
                {
                    ValueCollection entries = new ValueCollection();
                    // Enumeration values, such as digital or system states, go to the state column
                    // with a null number. Other values keep their number only when IsGood and get
                    // null otherwise.
                    if (av.Value is AFEnumerationValue)
                    {
                        entries.SetDateTimeValue(HIST_TIME, av.Timestamp.UtcTime);
                        entries.SetNumberValue(HIST_VALUE, null);
                        entries.SetStringValue(HIST_STATE, av.Value.ToString());
                        t.addRow(entries);
                    }
                    else
                    {
                        entries.SetDateTimeValue(HIST_TIME, av.Timestamp.UtcTime);
                        entries.SetNumberValue(HIST_VALUE, av.IsGood ? av.Value : null);
                        t.addRow(entries);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetPlotValuesByPointName", e);
                throw new GenericHTTPException("Error in GetPlotValuesByPointName", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return t;
        }

        // Returns the archived values of one PI point within the range, with the same row handling
        // as GetPlotValuesByPointName.
        [QuararexServiceDefinition(name = "GetRecordedValuesByPointName", description = "Get recorded values from OSIPI")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFValue" })]
        public InfoTable GetRecordedValuesByPointName([QuararexServiceParameter(name = "pointName", description = "pointName", baseType = "STRING")] string pointName, [QuararexServiceParameter(name = "startDate", description = "start time range", baseType = "DATETIME")] DateTime startDate, [QuararexServiceParameter(name = "endDate", description = "end time range", baseType = "DATETIME")] DateTime endDate, [QuararexServiceParameter(name = "maxCount", description = "The maximum number of points to be returned. ", baseType = "INTEGER")] int maxCount)
        {
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFValue"));

            try
            {
                var pt = PIPoint.FindPIPoint(_piServer, pointName);

                // With the Inside boundary, only events inside the range are returned. The empty
                // filter applies no filtering, filtered values are not included, and maxCount caps
                // the number of rows.
                var values = pt.RecordedValues(new AFTimeRange(new AFTime(startDate), new AFTime(endDate)), AFBoundaryType.Inside, "", false, maxCount);

                foreach (AFValue av in values)
                {
                    ValueCollection entries = new ValueCollection();
                    if (av.Value is AFEnumerationValue)
                    {
                        entries.SetDateTimeValue(HIST_TIME, av.Timestamp.UtcTime);
                        entries.SetNumberValue(HIST_VALUE, null);
                        entries.SetStringValue(HIST_STATE, av.Value.ToString());
                        t.addRow(entries);
                    }
                    else
                    {
                        entries.SetDateTimeValue(HIST_TIME, av.Timestamp.UtcTime);
                        entries.SetNumberValue(HIST_VALUE, av.IsGood ? av.Value : null);
                        t.addRow(entries);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetRecordedValuesByPointName", e);
                throw new GenericHTTPException("Error in GetRecordedValuesByPointName", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return t;
        }

        // Returns evenly spaced interpolated values of one PI point, with the same row handling as
        // the other history services.
        [QuararexServiceDefinition(name = "GetInterpolatedValuesByPointName", description = "Get recorded values from OSIPI")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFValue" })]
        public InfoTable GetInterpolatedValuesByPointName([QuararexServiceParameter(name = "pointName", description = "pointName", baseType = "STRING")] string pointName, [QuararexServiceParameter(name = "startDate", description = "start time range", baseType = "DATETIME")] DateTime startDate, [QuararexServiceParameter(name = "endDate", description = "end time range", baseType = "DATETIME")] DateTime endDate, [QuararexServiceParameter(name = "numberOfValues", description = "The number of interpolated values to return even spaced throughout the timeRange. ", baseType = "INTEGER")] int numberOfValues)
        {
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFValue"));

            try
            {
                var pt = PIPoint.FindPIPoint(_piServer, pointName);

                // The values span the whole range including both ends. For example, 00:00 to 01:00
                // with 5 values gives rows at 00:00, 00:15, 00:30, 00:45 and 01:00.
                var values = pt.InterpolatedValuesByCount(new AFTimeRange(new AFTime(startDate), new AFTime(endDate)), numberOfValues, "", false);

                foreach (AFValue av in values)
                {
                    ValueCollection entries = new ValueCollection();
                    if (av.Value is AFEnumerationValue)
                    {
                        entries.SetDateTimeValue(HIST_TIME, av.Timestamp.UtcTime);
                        entries.SetNumberValue(HIST_VALUE, null);
                        entries.SetStringValue(HIST_STATE, av.Value.ToString());
                        t.addRow(entries);
                    }
                    else
                    {
                        entries.SetDateTimeValue(HIST_TIME, av.Timestamp.UtcTime);
                        entries.SetNumberValue(HIST_VALUE, av.IsGood ? av.Value : null);
                        t.addRow(entries);
                    }
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetInterpolatedValuesByPointName", e);
                throw new GenericHTTPException("Error in GetInterpolatedValuesByPointName", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return t;
        }

        // Computes one summary of a PI point over the range and returns it as a single
        // OSIPI.AFValue row. The three option strings choose the summary type, the calculation
        // basis and which timestamp is reported.
        [QuararexServiceDefinition(name = "GetSummaryValuesByPointName", description = "Get recorded values from OSIPI")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFValue" })]
        public InfoTable GetSummaryValuesByPointName([QuararexServiceParameter(name = "pointName", description = "pointName", baseType = "STRING")] string pointName, [QuararexServiceParameter(name = "startDate", description = "start time range", baseType = "DATETIME")] DateTime startDate, [QuararexServiceParameter(name = "endDate", description = "end time range", baseType = "DATETIME")] DateTime endDate, [QuararexServiceParameter(name = "AFSummaryType", description = "Flag to indicate the summary type. Use property called AFSummaryTypes to look at possible enumerations. Must remotely bind this property.  ", baseType = "STRING")] string AFSummaryType, [QuararexServiceParameter(name = "AFCalculationBasis", description = "Flag to indicate the possible calculation options when performing summary calculations over time-series data.  ", baseType = "STRING")] string AFCalculationBasis, [QuararexServiceParameter(name = "AFTimestampCalculation", description = "Flag to indicate the timestamp returned for a value when a summary calculation is done.", baseType = "STRING")] string AFTimestampCalculation)
        {
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFValue"));

            try
            {
                var pt = PIPoint.FindPIPoint(_piServer, pointName);

                // Enum.Parse here is case-sensitive and expects AF SDK member names such as
                // 'Average', 'TimeWeighted' or 'Auto', as listed in the class's enumeration
                // properties. An unknown name throws, and the error is wrapped below.
                AFSummaryTypes summaryType = (AFSummaryTypes)Enum.Parse(typeof(AFSummaryTypes), AFSummaryType);
                AFCalculationBasis calculationBasis = (AFCalculationBasis)Enum.Parse(typeof(AFCalculationBasis), AFCalculationBasis);
                AFTimestampCalculation tSCalculation = (AFTimestampCalculation)Enum.Parse(typeof(AFTimestampCalculation), AFTimestampCalculation);


                var values = pt.Summary(new AFTimeRange(new AFTime(startDate), new AFTime(endDate)), summaryType, calculationBasis, tSCalculation);

                // The summary dictionary is indexed by the parsed type, so the parameter must name
                // a single summary type. A combined flag text such as 'Total, Average' parses but
                // has no single entry.
                var summaryValue = values[summaryType];



                // The summary value gets the same enumeration and quality handling as the history
                // services.
                ValueCollection entries = new ValueCollection();
                if (summaryValue.Value is AFEnumerationValue)
                {
                    entries.SetDateTimeValue(HIST_TIME, summaryValue.Timestamp.UtcTime);
                    entries.SetNumberValue(HIST_VALUE, null);
                    entries.SetStringValue(HIST_STATE, summaryValue.Value.ToString());
                    t.addRow(entries);
                }
                else
                {
                    entries.SetDateTimeValue(HIST_TIME, summaryValue.Timestamp.UtcTime);
                    entries.SetNumberValue(HIST_VALUE, summaryValue.IsGood ? summaryValue.Value : null);
                    t.addRow(entries);
                }

            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetSummaryValuesByPointName", e);
                throw new GenericHTTPException("Error in GetSummaryValuesByPointName", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return t;
        }

        // Returns the days-left count from the shared license-check instance as an INTEGER.
        [QuararexServiceDefinition(name = "GetOsipiLicenseDaysLeft", description = "Get OSIPI license days left")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INTEGER")]
        public IntegerPrimitive GetOsipiLicenseDaysLeft()
        {
            int daysLeft = OSIPILicenseCheck.GetInstance().GetDaysLeft();
            return new IntegerPrimitive(daysLeft);
        }
        #endregion //PI Points
        #endregion

        #region Helper Functions
        // Lists the names of the PISystem's AF databases for use as the database argument of the
        // other services.
        [QuararexServiceDefinition(name = "GetDatabases", description = "Gets databases from the PI system")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE", aspects = new string[] { "dataShape:OSIPI.AFDatabase" })]
        public InfoTable GetDatabases()
        {
            InfoTable t = new InfoTable(getDataShapeDefinition("OSIPI.AFDatabase"));

            try 
            { 
                // loop through all databases
                foreach (var database in _piSystem.Databases)
                {
                    // Null entries and the 'Configuration' database are skipped, matching the
                    // services that return nothing for that name.
                    if (database == null || database.Name == "Configuration") continue;

                    ValueCollection dbname = new ValueCollection();
                    dbname.SetStringValue(DATABASE_NAME, database.Name);
                    t.addRow(dbname);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Error, "Error in GetDatabases", e);
                throw new GenericHTTPException("Error in GetDatabases", RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR, e);
            }

            return t;
        }

        // Manual counterpart to the clear that MonitorOSIPIConnection performs after a long AF
        // outage.
        [QuararexServiceDefinition(name = "ClearAFCache", description = "Clears the AF cache")]
        [return: QuararexServiceResult(name = "result", description = "", baseType = "NOTHING")]
        public void ClearAFCache()
        {
            OSIsoft.AF.Diagnostics.AFCache.Clear();
        }

        // Shutdown is idempotent under _shutdownLock. The first call disconnects the PI server and
        // schedules the client shutdown on the thread pool; later calls only set the flag again.
        [QuararexServiceDefinition(name = "Shutdown", description = "Shutdown the client")]
        [return: QuararexServiceResult(name = "result", description = "", baseType = "NOTHING")]
        public void Shutdown()
        {
            lock (_shutdownLock)
            {
                if (!_shuttingDown)
                {
                    _piServer.Disconnect();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(shutdownThread));
                }
                // Setting _shuttingDown also ends MonitorOSIPIConnection's loop once its current
                // sleep is over.
                _shuttingDown = true;
            }
        }

        // Runs on a thread-pool thread queued by Shutdown. The one-second delay lets the Shutdown
        // service call return to the platform before the client is shut down.
        private void shutdownThread(object state)
        {
            // Sleep 1 second to allow this service to return before we shut down
            try
            {
                Thread.Sleep(1000);
                // Errors from the client shutdown are swallowed, since this thread-pool item has
                // no caller to report them to.
                this.getClient().shutdown();
            }
            catch { }
        }

        #endregion //Helper Functions
        #endregion //Services

        #region Metadata

        // Registers every data shape this thing uses. Services build InfoTables from these shapes
        // by name, so each shape's column names must match the keys the services write.
        private void DefineMetadata()
        {
            try
            {
                /*---------- Data Shapes ----------*/
                #region Define Data Shapes
                // Data Shape for OSIPI.PIPointItems
                FieldDefinitionCollection fields = new FieldDefinitionCollection();
                // These column names match the configuration-table columns read by
                // AddItemsToPropertyCollection, BrowseSubscribedPIPoints and ValidateItem.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition("name", BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition("Source", BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition("BaseType", BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition("SourceType", BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.PIPointItems", fields);

                // Data Shape for OSIPI.AFAttributeUpdateEvent
                fields = new FieldDefinitionCollection();
                // Matches the four fields fired with UpdatedAttributeValue in
                // CheckForElementAttributeUpdateEvents.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFDATA_PIPE_ATTR_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFDATA_PIPE_ATTR_TYPE, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFDATA_PIPE_ELEMENT_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFDATA_PIPE_VALUEE, BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.AFAttributeUpdateEvent", fields);

                // Data Shape for OSIPI.AFAttributes
                fields = new FieldDefinitionCollection();
                // OSIPI.AFAttributes is the nested shape named by the attributes columns of
                // OSIPI.AFElements and OSIPI.AFElementTemplates, and by the custom attributes
                // column of OSIPI.AFEventFrameDetails.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFATTRIBUTE_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFATTRIBUTE_DESCRIPTION, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFATTRIBUTE_CATEGORY, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFATTRIBUTE_TYPE, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFATTRIBUTE_UOM, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFATTRIBUTE_VALUE, BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.AFAttributes", fields);

                // Data Shape for OSIPI.AFElements
                fields = new FieldDefinitionCollection();
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_DESC, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_TEMPLATE, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_CATEGORY, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_TEMPLATEID, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_PARENTID, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_UNIQUEID, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFDATABASE, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_ATTRIBUTES, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFAttributes")));
                this.defineDataShapeDefinition("OSIPI.AFElements", fields);


                // Data Shape for OSIPI.AFElementsForSubscription
                fields = new FieldDefinitionCollection();
                // ConfigureOSIElementSubscriptions reads the uniqueId column of this shape to find
                // each element.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_UNIQUEID, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFDATABASE, BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.AFElementsForSubscription", fields);

                // Data Shape for OSIPI.AFElementTemplates
                fields = new FieldDefinitionCollection();
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_UNIQUEID, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_DESC, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_CATEGORY, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFELEMENT_ATTRIBUTES, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFAttributes")));
                this.defineDataShapeDefinition("OSIPI.AFElementTemplates", fields);

                // Data Shape for OSIPI.PIPoints
                fields = new FieldDefinitionCollection();
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_TYPE, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_ID, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_DESCRIPTOR, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_EXTENTED_DESCRIPTOR, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_CREATE_DATE, BaseTypes.DATETIME));
                this.defineDataShapeDefinition("OSIPI.PIPoints", fields);


                // Data Shape for OSIPI.PIPointsByCalculation
                fields = new FieldDefinitionCollection();
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_NAME, BaseTypes.STRING));
                // intervalCountOrNumber is INTEGER here, but GetDataByCalculationType reads it as
                // a string and parses it with int.Parse.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_INTERVAL_COUNT_OR_NUMBER, BaseTypes.INTEGER));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_FORWARD, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(POINT_CALCULATION_TYPE, BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.PIPointsByCalculation", fields);

                // Data Shape for OSIPI.AFValue
                fields = new FieldDefinitionCollection();
                // timestamp, value and state form the row layout of every history and summary
                // service.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_TIME, BaseTypes.DATETIME));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_VALUE, BaseTypes.NUMBER));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_STATE, BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.AFValue", fields);

                // Data Shape for OSIPI.AFDatabase
                fields = new FieldDefinitionCollection();
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(DATABASE_NAME, BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.AFDatabase", fields);

                // Data Shape for OSIPI.MultiPointAFValue
                fields = new FieldDefinitionCollection();
                // Eight fixed label/table pairs. GetDataByCalculationType builds the same names by
                // appending 1 to 8 to the label and value prefixes.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_LABEL1, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_VALUE1, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFValue")));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_LABEL2, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_VALUE2, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFValue")));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_LABEL3, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_VALUE3, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFValue")));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_LABEL4, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_VALUE4, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFValue")));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_LABEL5, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_VALUE5, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFValue")));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_LABEL6, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_VALUE6, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFValue")));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_LABEL7, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_VALUE7, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFValue")));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_LABEL8, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(HIST_VALUE8, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFValue")));
                this.defineDataShapeDefinition("OSIPI.MultiPointAFValue", fields);

                // Data Shape for OSIPI.EnumDS
                fields = new FieldDefinitionCollection();
                // A single enumValue column. It is used by the enum default tables in the class
                // annotations and by enumSetTable in GetAFEventFrameDetails.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(ENUM_VALUE, BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.EnumDS", fields);

                // Data Shape for OSIPI.AFEventFrame
                fields = new FieldDefinitionCollection();
                // The summary shape of GetAFEventFrames is a subset of OSIPI.AFEventFrameDetails,
                // so shared columns have the same names.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_UNIQUEID, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_STARTTIME, BaseTypes.DATETIME));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_ENDTIME, BaseTypes.DATETIME));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_DURATION, BaseTypes.NUMBER));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_TYPE, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_SEVERITY, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_TEMPLATE, BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.AFEventFrame", fields);

                // Data Shape for OSIPI.AFEventFrameDetails
                fields = new FieldDefinitionCollection();
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_UNIQUEID, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_PRIMARY_REFERENCED_ELEMENT, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_STARTTIME, BaseTypes.DATETIME));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_ENDTIME, BaseTypes.DATETIME));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_DURATION, BaseTypes.NUMBER));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_COMMENT, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_REASON, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_CHANGE_HISTORY, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_TYPE, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_LOCKED, BaseTypes.BOOLEAN));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_IS_ACKNOWLDEGED, BaseTypes.BOOLEAN));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_ACKNOWLEDGED_BY, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_ACKNOWLEDGED_DATE, BaseTypes.DATETIME));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_SEVERITY, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_TEMPLATE, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_PATH, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_CUSTOM_ATTRIBUTES, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.AFAttributes")));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_ENUMSET, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.EnumDS")));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_COMMENTS, BaseTypes.INFOTABLE, AspectCollection.fromString("dataShape:OSIPI.Comments")));
                this.defineDataShapeDefinition("OSIPI.AFEventFrameDetails", fields);

                // Data Shape for OSIPI.AFEventChangeHistory
                fields = new FieldDefinitionCollection();
                // UpdateAFEventFrame fills name, attrName and changes. The username and timestamp
                // columns are part of the shape but are left unset there.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_CHANGE_HISTORY_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_CHANGE_HISTORY_ATTR_NAME, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_CHANGE_HISTORY_CHANGES, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_CHANGE_HISTORY_USERNAME, BaseTypes.USERNAME));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AFEVENT_FRAME_CHANGE_HISTORY_TIMESTAMP, BaseTypes.DATETIME));
                this.defineDataShapeDefinition("OSIPI.AFEventChangeHistory", fields);

                // Data Shape for OSIPI.Comments
                fields = new FieldDefinitionCollection();
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AF_COMMENTS_ID, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AF_COMMENTS_VALUE, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AF_COMMENTS_MODIFYDATE, BaseTypes.DATETIME));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AF_COMMENTS_MODIFIER, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AF_COMMENTS_CREATOR, BaseTypes.STRING));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AF_COMMENTS_CREATIONDATE, BaseTypes.DATETIME));
                this.defineDataShapeDefinition("OSIPI.Comments", fields);

                // Data Shape for OSIPI.UpdateAFAttributeResult
                fields = new FieldDefinitionCollection();
                // Success and Message are the literal keys UpdateAFAttributes writes into each
                // result row.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AF_ATTRIBUTEUPDATE_SUCCESS, BaseTypes.BOOLEAN));
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition(AF_ATTRIBUTEUPDATE_MESSAGE, BaseTypes.STRING));
                this.defineDataShapeDefinition("OSIPI.UpdateAFAttributeResult", fields);

                // Data Shape for GenericStringList
                fields = new FieldDefinitionCollection();
                // item is the only column GetDefaultUoMs fills.
                fields.addFieldDefinition(new com.quararex.metadata.FieldDefinition("item", BaseTypes.STRING));
                this.defineDataShapeDefinition("GenericStringList", fields);

                #endregion //Define Data Shapes
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown, so a failure here stops the constructor
                // through Init.
                LoggerFactory.Log(_logger, TraceEventType.Error, "Could not create required Quararex platform objects.", e);
                throw e;
            }
        }
        #endregion //Metadata

        #region Members
        #region Constants
        // Column-name constants shared by the data shapes and the services. Several constants
        // carry the same text, for example 'name', 'uniqueId' and 'value', so columns line up
        // across the element, attribute, event frame and history shapes.
        private static string AFELEMENT_NAME = "name";
        private static string AFELEMENT_DESC = "description";
        private static string AFELEMENT_TEMPLATE = "template";
        private static string AFELEMENT_CATEGORY = "category"; // comma separated string
        private static string AFELEMENT_TEMPLATEID = "templateId";
        private static string AFELEMENT_PARENTID = "parentId";
        private static string AFELEMENT_UNIQUEID = "uniqueId";
        private static string AFELEMENT_ATTRIBUTES = "attributes";

        private static string AFATTRIBUTE_NAME = "name";
        private static string AFATTRIBUTE_DESCRIPTION = "description";
        private static string AFATTRIBUTE_CATEGORY = "category";
        private static string AFATTRIBUTE_TYPE = "valueType";
        private static string AFATTRIBUTE_UOM = "uom";
        private static string AFATTRIBUTE_VALUE = "value";

        private static string AFEVENT_FRAME_NAME = "name";
        private static string AFEVENT_FRAME_UNIQUEID = "uniqueId";
        private static string AFEVENT_FRAME_TYPE = "type";
        private static string AFEVENT_FRAME_STARTTIME = "startTime";
        private static string AFEVENT_FRAME_ENDTIME = "endTime";
        private static string AFEVENT_FRAME_PRIMARY_REFERENCED_ELEMENT = "primaryReferencedElement";
        private static string AFEVENT_FRAME_REASON = "reason";
        private static string AFEVENT_FRAME_CHANGE_HISTORY = "changeHistory";
        private static string AFEVENT_FRAME_COMMENT = "comment";
        private static string AFEVENT_FRAME_DURATION = "duration";
        private static string AFEVENT_FRAME_LOCKED = "locked";
        private static string AFEVENT_FRAME_IS_ACKNOWLDEGED = "isAcknowledged";
        private static string AFEVENT_FRAME_ACKNOWLEDGED_BY = "acknowledgedBy";
        private static string AFEVENT_FRAME_ACKNOWLEDGED_DATE = "acknowledgedDate";
        private static string AFEVENT_FRAME_TEMPLATE = "template";
        private static string AFEVENT_FRAME_PATH = "path";
        private static string AFEVENT_FRAME_SEVERITY = "severity";
        private static string AFEVENT_FRAME_CUSTOM_ATTRIBUTES = "customAttributes";
        private static string AFEVENT_FRAME_ENUMSET = "enumSet";
        private static string AFEVENT_FRAME_COMMENTS = "comments";

        private static string AFEVENT_FRAME_CHANGE_HISTORY_NAME = "name";
        private static string AFEVENT_FRAME_CHANGE_HISTORY_USERNAME = "username";
        private static string AFEVENT_FRAME_CHANGE_HISTORY_CHANGES = "changes";
        private static string AFEVENT_FRAME_CHANGE_HISTORY_ATTR_NAME = "attrName";
        private static string AFEVENT_FRAME_CHANGE_HISTORY_TIMESTAMP = "timestamp";

        private static string AF_COMMENTS_ID = "id";
        private static string AF_COMMENTS_VALUE = "value";
        private static string AF_COMMENTS_MODIFYDATE = "modifydate";
        private static string AF_COMMENTS_MODIFIER = "modifier";
        private static string AF_COMMENTS_CREATOR = "creator";
        private static string AF_COMMENTS_CREATIONDATE = "creationdate";

        private static string AF_ATTRIBUTEUPDATE_SUCCESS = "Success";
        private static string AF_ATTRIBUTEUPDATE_MESSAGE = "Message";

        private static string AFDATABASE = "database";

        // Field names of the UpdatedAttributeValue event payload.
        private static string AFDATA_PIPE_ATTR_NAME = "attrName";
        private static string AFDATA_PIPE_ATTR_TYPE = "attrType";
        private static string AFDATA_PIPE_ELEMENT_NAME = "elemName";
        private static string AFDATA_PIPE_VALUEE = "value";

        private static string POINT_NAME = "pointName";
        private static string POINT_TYPE = "pointType";
        private static string POINT_ID = "pointID";
        private static string POINT_DESCRIPTOR = "descriptor";
        private static string POINT_EXTENTED_DESCRIPTOR = "extendedDescriptor";
        private static string POINT_CREATE_DATE = "createDate";
        private static string POINT_INTERVAL_COUNT_OR_NUMBER = "intervalCountOrNumber";
        private static string POINT_FORWARD = "forward";
        private static string POINT_CALCULATION_TYPE = "calculationType";

        private static string ENUM_VALUE = "enumValue";

        // HIST_LABEL and HIST_VALUE also serve as prefixes: appending 1 to 8 gives the
        // MultiPointAFValue column names listed below.
        private static string HIST_TIME = "timestamp";
        private static string HIST_VALUE = "value";
        private static string HIST_STATE = "state";
        private static string HIST_LABEL = "pointName";
        private static string HIST_LABEL1 = "pointName1";
        private static string HIST_VALUE1 = "value1";
        private static string HIST_LABEL2 = "pointName2";
        private static string HIST_VALUE2 = "value2";
        private static string HIST_LABEL3 = "pointName3";
        private static string HIST_VALUE3 = "value3";
        private static string HIST_LABEL4 = "pointName4";
        private static string HIST_VALUE4 = "value4";
        private static string HIST_LABEL5 = "pointName5";
        private static string HIST_VALUE5 = "value5";
        private static string HIST_LABEL6 = "pointName6";
        private static string HIST_VALUE6 = "value6";
        private static string HIST_LABEL7 = "pointName7";
        private static string HIST_VALUE7 = "value7";
        private static string HIST_LABEL8 = "pointName8";
        private static string HIST_VALUE8 = "value8";

        private static string DATABASE_NAME = "databaseName";

        #endregion //Constants
        // TCP port that PingHost opens on the AF server host to judge whether the host is
        // reachable.
        private const int AFConnectionPort = 5457;
        // Both are set once in Init from the configuration and reused by every service and
        // background poll afterwards.
        private PIServer _piServer = null;
        private PISystem _piSystem = null;


        // The polling timer; it exists only when the configured scan rate is nonzero.
        private System.Timers.Timer _attributeUpdate;

        // Replaced, after the old one is disposed, on every call of the matching
        // Configure...Subscriptions method. The timer callbacks read these fields from other
        // threads.
        private AFDataPipe _afDataPipe = null;
        private PIDataPipe _piDataPipe = null;
        // Serializes the platform property pushes started by
        // UpdateSubscribedPropertiesinBackground.
        private readonly object _updateLock;

        private HierarchyFilesManager _fileManager;
        // Key is the virtual directory name passed to SendFile; Value is the folder path given to
        // the file manager.
        private KeyValuePair<string, string> _hierarchyFilesVirtualDirectory;


        private string _server = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;
        // Configuration whose tables drive properties, subscriptions and virtual directories. The
        // subscription services persist their edits through Save.
        private OSIPIConfiguration _OSIConfig = new OSIPIConfiguration();
        // Guards the check and set of _shuttingDown in Shutdown.
        private object _shutdownLock = new object();
        // Set by Shutdown and read by the monitor loop as its exit condition.
        private bool _shuttingDown = false;
        // Guards changes to the PI point configuration table in the add and remove services.
        private object _configLock = new object();

        private Thread monitorOSIPI;
        // Local-time tick count taken at the first failed probe of the current outage.
        private TimeSpan disconnectionTimespan;
        private bool isOsipiDisconnected = false;
        // Sleep between connection probes, in milliseconds: 300000 ms is five minutes.
        private int monitorOsipiConnectionInterval = 300000;

        #endregion //Members
    }
}
