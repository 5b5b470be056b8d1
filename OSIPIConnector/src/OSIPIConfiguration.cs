/*
 * Defines the connector's persisted configuration: Initialize registers five tables (a single-row
 * Settings table with defaults, three multi-row tables for element-attribute subscriptions, PI
 * point subscriptions and virtual directories, and a single-row extension-state table), then
 * overlays values from an installer app.config placed beside the assembly. Typed properties read
 * and write cells in the first row of these tables; each getter logs and returns a fallback value
 * on any error, and each setter writes the cell, calls Save, and rethrows on failure.
 * GetHierarchyFilesVirtualDirectory looks up or creates the hierarchy-files directory entry and
 * repairs a path that no longer exists.
 */
using com.quararex.common.logging;
using com.quararex.metadata;
using com.quararex.metadata.collections;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using OSIsoft.AF;
using OSIsoft.AF.PI;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace com.quararex.osipi
{
    /// <summary>
    /// ConfigTables, Save, Encrypt, GetPossiblyEncryptedString and the connection properties used
    /// below are inherited from the base Configuration.
    /// </summary>
    public class OSIPIConfiguration : Configuration
    {
        /// <summary>
        /// Fallback values for Initialize and the getters. Static readonly fields are initialized
        /// in textual order, so servers and systems exist before PIServer and PISystem read their
        /// defaults, and ExecutionDirectory is set before the hierarchy path is built from it;
        /// reordering these lines would make those reads see null. The const members are compiled
        /// into callers and do not start this initialization, but the first access to any static
        /// field does, which constructs the PIServers and PISystems collections and reads their
        /// defaults.
        /// </summary>
        private static class OSIPIDefaults
        {
            public const string Username = "pidemo";
            public const string Password = "";
            public const string AttributeScanRate = "10000";
            public const bool ConnectWithCreds = false;
            public const bool IsWritePermissionsDisabled = false;
            private static readonly PIServers servers = new PIServers();
            public static readonly PIServer PIServer = servers.DefaultPIServer;
            private static readonly PISystems systems = new PISystems();
            public static readonly PISystem PISystem = systems.DefaultPISystem;
            /// <summary>
            /// Directory of the executing assembly; app.config and the default hierarchy folder are
            /// both resolved against it.
            /// </summary>
            static string executionLocation = Assembly.GetExecutingAssembly().Location;
            public static string ExecutionDirectory = Path.GetDirectoryName(executionLocation);
            /// <summary>
            /// Key is the virtual directory name matched in GetHierarchyFilesVirtualDirectory;
            /// value is the HierarchyFiles folder under ExecutionDirectory.
            /// </summary>
            public static readonly KeyValuePair<string,string> DefaultHierarchyFilesVirtualDirectory 
                = new KeyValuePair<string, string>("HierachyFiles", Path.Combine(ExecutionDirectory, "HierarchyFiles"));
        }

        /// <summary>
        /// Initial values for the single row of the OSIPIExtension table.
        /// </summary>
        private static class ExtensionDefaults
        {
            public const bool IsUploaded = false;
            public const bool IsThingCreated = false;
        }

        /// <summary>
        /// Table and field names used by the accessors; Initialize spells the same names as
        /// literals, so a change here must be mirrored there to keep the accessors pointing at the
        /// registered tables and fields.
        /// </summary>
        public static class OSIPIConstants
        {
            public const string OSIPISettingsConfigTable = "Settings";
            public const string OSIPIUserName = "Username";
            public const string OSIPIPassword = "Password";
            public const string OSIAFAttributeScanRate = "AFAttributeScanRate";
            public const string OSIConnectWithCreds = "ConnectWithCreds";
            public const string OSIPIServerName = "PIServerName";
            public const string OSIAFServerName = "AFServerName";
            public const string NameField = "name";
            public const string UniqueIDField = "uniqueId";
            public const string DatabaseField = "database";
            public const string SourceField = "Source";
            public const string BaseTypeField = "BaseType";
            public const string SourceTypeField = "SourceType";
            public const string PathField = "path";
            /// <summary>
            /// Matches a run of word characters wrapped in double square brackets, such as
            /// [[tag1]].
            /// </summary>
            public const string ParameterRegex = @"\[\[\w+\]\]";
            public const string ParameterNamePrefix = "@";
            public const string ParameterReplacement = "?";
            public const string ElementAttributeConfigTable = "OSIElementAttributeSubscriptions";
            public const string PIPointConfigTable = "OSIPIPointSubscriptions";
            public const string VirtualDirectoriesTable = "OSIPIVirtualDirectories";
            public const string OSIPIExtensionTable = "OSIPIExtension";
            public const string IsUploadedField = "isUploaded";
            public const string IsThingCreatedField = "isThingCreated";
            public const string IsWritePermissionsDisabled = "isWritePermissionsDisabled";
        }

        /// <summary>
        /// Reading ExecutionDirectory here starts the OSIPIDefaults static initialization if it has
        /// not run yet.
        /// </summary>
        public string returnExecutionDirectory()
        {
           return OSIPIDefaults.ExecutionDirectory;
        }
        /// <summary>
        /// Settings and OSIPIExtension are seeded with one default row each because their accessors
        /// only ever read getFirstRow; the subscription and virtual directory tables start empty
        /// and are filled as rows are added. Installer overrides are applied last, after every
        /// table is registered.
        /// </summary>
        protected override void Initialize(ConfigurationTableCollection configTables)
        {
            FieldDefinitionCollection fieldDefCollection;
            FieldDefinition fDef;


            // Single-row table: every field defined below gets a default in the one row added
            // after the shape is set.
            ConfigurationTable configTable = new ConfigurationTable();
            configTable.setName("Settings");
            configTable.setMultiRow(false);
            fieldDefCollection = new FieldDefinitionCollection();
            fieldDefCollection.addFieldDefinition(new FieldDefinition("Username",
                "The username for credientials.", BaseTypes.STRING));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("Password",
                    "The password for the associated user.", BaseTypes.STRING));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("AFAttributeScanRate",
                   "The scan rate for scanning attribute updates .", BaseTypes.STRING));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("ConnectWithCreds",
            "Indicates whether to use the above credientials when connecting to PI or use the standard connect method.", BaseTypes.BOOLEAN));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("PIServerName",
                "PI server name",  BaseTypes.STRING));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("AFServerName",
                "AF server name", BaseTypes.STRING));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("isWritePermissionsDisabled",
                "Disable Write Premissions",  BaseTypes.BOOLEAN));
            DataShapeDefinition dataShape = new DataShapeDefinition(fieldDefCollection);

            configTable.setDataShape(dataShape);
            ValueCollection vc = new ValueCollection();
            vc.Add("Username", new StringPrimitive(OSIPIDefaults.Username));
            vc.Add("Password", new StringPrimitive(OSIPIDefaults.Password));
            vc.Add("AFAttributeScanRate", new StringPrimitive(OSIPIDefaults.AttributeScanRate));
            vc.Add("ConnectWithCreds", new BooleanPrimitive(OSIPIDefaults.ConnectWithCreds));
            // Server names default to the ToString of the default PI server and AF system,
            // evaluated when this row is built.
            vc.Add("PIServerName", new StringPrimitive(OSIPIDefaults.PIServer.ToString()));
            vc.Add("AFServerName", new StringPrimitive(OSIPIDefaults.PISystem.ToString()));
            vc.Add("isWritePermissionsDisabled", new BooleanPrimitive(OSIPIDefaults.IsWritePermissionsDisabled));
            // This is the row the Settings accessors reach through getFirstRow.
            configTable.addRow(vc);

            configTables.Add("Settings", configTable);

            // One row per subscribed element, described by name, unique ID and source database; no
            // rows are seeded.
            configTable = new ConfigurationTable();
            configTable.setName("OSIElementAttributeSubscriptions");
            configTable.setMultiRow(true);
            fieldDefCollection = new FieldDefinitionCollection();
            fDef = new FieldDefinition("name",
                "The name of the element to subscribe to", BaseTypes.STRING);
            fieldDefCollection.addFieldDefinition(fDef);
            fDef = new FieldDefinition("uniqueId",
                "The unique ID of the element", BaseTypes.STRING);
            fieldDefCollection.addFieldDefinition(fDef);
            fDef = new FieldDefinition("database",
                "The database the element came from", BaseTypes.STRING);
            fieldDefCollection.addFieldDefinition(fDef);
            dataShape = new DataShapeDefinition(fieldDefCollection);
            configTable.setDataShape(dataShape);
            configTables.Add("OSIElementAttributeSubscriptions", configTable);

            // One row per subscribed PI point: name holds the point name without periods, Source
            // its actual name, with its base type and source type alongside.
            configTable = new ConfigurationTable();
            configTable.setName("OSIPIPointSubscriptions");
            configTable.setMultiRow(true);
            fieldDefCollection = new FieldDefinitionCollection();
            fDef = new FieldDefinition("name",
                "The name without periods of the PIPoint for subscription", BaseTypes.STRING);
            fieldDefCollection.addFieldDefinition(fDef);
            fDef = new FieldDefinition("BaseType",
                "The type of the PIPoint for subscription", BaseTypes.STRING);
            fieldDefCollection.addFieldDefinition(fDef);
            fDef = new FieldDefinition("Source",
                "The actual name of the PIPoint for subscription", BaseTypes.STRING);
            fieldDefCollection.addFieldDefinition(fDef);
            fDef = new FieldDefinition("SourceType",
                "The source type of the PIPoint for subscription", BaseTypes.STRING);
            fieldDefCollection.addFieldDefinition(fDef);
            dataShape = new DataShapeDefinition(fieldDefCollection);
            configTable.setDataShape(dataShape);
            configTables.Add("OSIPIPointSubscriptions", configTable);

            // Name and path pairs; no rows are seeded, so GetHierarchyFilesVirtualDirectory adds
            // the default entry on its first call.
            configTable = new ConfigurationTable();
            configTable.setName("OSIPIVirtualDirectories");
            configTable.setMultiRow(true);
            fieldDefCollection = new FieldDefinitionCollection();
            fDef = new FieldDefinition("name",
                "The name of the virtual directory", BaseTypes.STRING);
            fieldDefCollection.addFieldDefinition(fDef);
            fDef = new FieldDefinition("path",
                "Path to the directory", BaseTypes.STRING);
            fieldDefCollection.addFieldDefinition(fDef);
            dataShape = new DataShapeDefinition(fieldDefCollection);
            configTable.setDataShape(dataShape);
            configTables.Add("OSIPIVirtualDirectories", configTable);

            // Single row of extension flags, both seeded false so the getters always have a row to
            // read.
            configTable = new ConfigurationTable();
            configTable.setName("OSIPIExtension");
            configTable.setMultiRow(false);
            fieldDefCollection = new FieldDefinitionCollection();
            fieldDefCollection.addFieldDefinition(new FieldDefinition("isUploaded",
                "Indicates extension availability on server", BaseTypes.BOOLEAN));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("isThingCreated",
                "Indicates extension availability on server", BaseTypes.BOOLEAN));

            dataShape = new DataShapeDefinition(fieldDefCollection);
            configTable.setDataShape(dataShape);
            vc = new ValueCollection();
            vc.Add("isUploaded", new BooleanPrimitive(ExtensionDefaults.IsUploaded));
            vc.Add("isThingCreated", new BooleanPrimitive(ExtensionDefaults.IsThingCreated));
            configTable.addRow(vc);
            configTables.Add("OSIPIExtension", configTable);

            // read initial settings from the file and put them in the config, then remove it
            TryReadInitialConfiguration();
        }

        /// <summary>
        /// Applies one-time values from app.config in ExecutionDirectory and then deletes that
        /// file, so the overrides are taken only once. The Settings indexer returns null for an
        /// absent key, so a missing file, section or key ends in a null access: the catch logs a
        /// warning, the keys after it are not applied, and the file stays on disk.
        /// </summary>
        private void TryReadInitialConfiguration()
        {
            try
            {
                var configMap = new ExeConfigurationFileMap();
                configMap.ExeConfigFilename = Path.Combine(OSIPIDefaults.ExecutionDirectory, "app.config");
                var exeConfig = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
                var appSettingsSection = exeConfig.GetSection("appSettings") as AppSettingsSection;
                ServerAddress = appSettingsSection.Settings["TwxAddress"].Value;
                AppKey = appSettingsSection.Settings["AppKey"].Value;
                ThingName = appSettingsSection.Settings["ThingName"].Value;
                int serverPort;
                // A port that does not parse as an int, e.g. "abc", leaves ServerPort unchanged;
                // "8443" sets it to 8443.
                if (Int32.TryParse(appSettingsSection.Settings["TwxPort"].Value, out serverPort))
                {
                    ServerPort = serverPort;
                }
                // Any non-empty value, including "false", sets DisableEncryption to true; an empty
                // value leaves it as it was.
                if (appSettingsSection.Settings["DisableEncryption"].Value != string.Empty)
                {
                    DisableEncryption = true;
                }
                // Non-empty server names go through the property setters, which save the
                // configuration immediately; an empty value keeps the default already in the
                // Settings row.
                if (appSettingsSection.Settings["PIServerName"].Value != string.Empty)
                {
                    PIServerName = appSettingsSection.Settings["PIServerName"].Value;
                }
                if (appSettingsSection.Settings["AFServerName"].Value != string.Empty)
                {
                    AFServerName = appSettingsSection.Settings["AFServerName"].Value;
                }
                // Reached only when every read above succeeded, so a file that failed part-way is
                // left in place.
                File.Delete(configMap.ExeConfigFilename);
            }
            catch(Exception eReadConfig)
            {
                LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not read initial installer configuration.", eReadConfig);
            }
        }

        protected override string DefaultConfigFileName
        {
            get { return "OSIPIConnector.config"; }
        }

        protected override string DefaultConnectedThingClientGatewayName
        {
            get { return "OSIPIGateway"; }
        }

        protected override string DefaultThingName
        {
            get { return "OSIPIThing"; }
        }

        protected override string DefaultWindowsServiceName
        {
            get { return "QuaraRexOSIPIClient"; }
        }

        protected override string DefaultWindowsServiceDescription
        {
            get { return "QuaraRex .NET OSIPI Client"; }
        }

        protected override string DefaultWindowsServiceDisplayName
        {
            get { return "QuaraRex .NET OSIPI Client"; }
        }

        protected override string DefaultWindowsServicesStartMode
        {
            get { return "Manual"; }
        }

        /// <summary>
        /// The row may hold the plain default written by Initialize or an encrypted value written
        /// by the setter; both are read through GetPossiblyEncryptedString.
        /// </summary>
        public string Username
        {
            get
            {
                // Returned unchanged when the Settings table, its row or the field cannot be read;
                // the warning below is logged instead of throwing.
                var username = OSIPIDefaults.Username;
                try
                {
                    // ConfigTables is indexed by table name; getFirstRow picks the single Settings
                    // row seeded in Initialize.
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    username = GetPossiblyEncryptedString(settingsRow, OSIPIConstants.OSIPIUserName);
                }
                catch (Exception eGetUsername)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not get Username value from configuration, using default.", eGetUsername);
                }
                return username;
            }
            set
            {
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    // Stored encrypted and persisted at once through Save.
                    settingsRow.SetStringValue(OSIPIConstants.OSIPIUserName, Encrypt(value));
                    Save();
                }
                catch (Exception eSetUsername)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not set Username.", eSetUsername);
                    // Rethrown after logging, so the caller knows the value was not saved.
                    throw eSetUsername;
                }
            }
        }

        /// <summary>
        /// Same read and write pattern as Username: the setter encrypts before saving, the getter
        /// reads through GetPossiblyEncryptedString, logs on failure and returns the value it was
        /// initialized with.
        /// </summary>
        public string Password
        {
            get
            {
                var password = "";
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    password = GetPossiblyEncryptedString(settingsRow, OSIPIConstants.OSIPIPassword);
                }
                catch (Exception eGetPassword)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not get Password value from configuration, using default.", eGetPassword);
                }
                return password;
            }
            set
            {
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    settingsRow.SetStringValue(OSIPIConstants.OSIPIPassword, Encrypt(value));
                    Save();
                }
                catch (Exception eSetPassword)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not set Password.", eSetPassword);
                    throw eSetPassword;
                }
            }
        }

        /// <summary>
        /// The setter stores the name as given, without Encrypt, and the getter reads it through
        /// GetPossiblyEncryptedString; on a read failure the getter returns String.Empty.
        /// TryReadInitialConfiguration also writes through this setter.
        /// </summary>
        public string PIServerName
        {
            get
            {
                var serverName = String.Empty;
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    serverName = GetPossiblyEncryptedString(settingsRow, OSIPIConstants.OSIPIServerName);
                }
                catch (Exception eGetServerName)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not get PIServerName value from configuration, using default.", eGetServerName);
                }
                return serverName;
            }
            set
            {
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    settingsRow.SetStringValue(OSIPIConstants.OSIPIServerName, value);
                    Save();
                }
                catch (Exception eSetServerName)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not set PIServerName.", eSetServerName);
                    throw eSetServerName;
                }
            }
        }

        /// <summary>
        /// Same pattern as PIServerName, for the AF server name field.
        /// </summary>
        public string AFServerName
        {
            get
            {
                var serverName = String.Empty;
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    serverName = GetPossiblyEncryptedString(settingsRow, OSIPIConstants.OSIAFServerName);
                }
                catch (Exception eGetServerName)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not get AFServerName value from configuration, using default.", eGetServerName);
                }
                return serverName;
            }
            set
            {
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    settingsRow.SetStringValue(OSIPIConstants.OSIAFServerName, value);
                    Save();
                }
                catch (Exception eSetServerName)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not set AFServerName.", eSetServerName);
                    throw eSetServerName;
                }
            }

        }

        /// <summary>
        /// Kept as a string; the setter encrypts it like Username, so reads go through
        /// GetPossiblyEncryptedString and fall back to OSIPIDefaults.AttributeScanRate on failure.
        /// </summary>
        public string AFAttributeScanRate
        {
            get
            {
                var scanRate = OSIPIDefaults.AttributeScanRate;
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    scanRate = GetPossiblyEncryptedString(settingsRow, OSIPIConstants.OSIAFAttributeScanRate);
                }
                catch (Exception eGetScanRate)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not get AFAttributeScanRate value from configuration, using default.", eGetScanRate);
                }
                return scanRate;
            }
            set
            {
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    settingsRow.SetStringValue(OSIPIConstants.OSIAFAttributeScanRate, Encrypt(value));
                    Save();
                }
                catch (Exception eSetScanRate)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not set AFAttributeScanRate.", eSetScanRate);
                    throw eSetScanRate;
                }

            }
        }

        /// <summary>
        /// Boolean settings are read with getValue and Convert.ToBoolean; a missing field or a
        /// value that cannot be converted throws inside the try, and the getter returns the
        /// default, false.
        /// </summary>
        public bool IsWritePermissionsDisabled
        {
            get
            {
                bool value = OSIPIDefaults.IsWritePermissionsDisabled;
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    value = Convert.ToBoolean(settingsRow.getValue(OSIPIConstants.IsWritePermissionsDisabled));
                }
                catch (Exception eGetWritePermissions)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not get Write Permissions value from configuration, using default.", eGetWritePermissions);
                }
                return value;
            }
            set
            {
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    settingsRow.SetBooleanValue(OSIPIConstants.IsWritePermissionsDisabled, value);
                    Save();
                }
                catch (Exception exception)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not set Write Permissions setting in config file.", exception);
                    // Rethrows the original exception after logging, so the caller sees the failed
                    // write.
                    throw;
                }
            }
        }

        /// <summary>
        /// Same pattern as IsWritePermissionsDisabled, for the ConnectWithCreds field of the
        /// Settings row.
        /// </summary>
        public bool ConnectWithCreds
        {
            get
            {
                var value = OSIPIDefaults.ConnectWithCreds;
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    value = Convert.ToBoolean(settingsRow.getValue(OSIPIConstants.OSIConnectWithCreds));
                }
                catch (Exception exception)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not get ConnectWithCreds value from configuration, using default.", exception);
                }
                return value;
            }
            set
            {
                try
                {
                    var settingsTable = ConfigTables[OSIPIConstants.OSIPISettingsConfigTable];
                    var settingsRow = settingsTable.getFirstRow();
                    settingsRow.SetBooleanValue(OSIPIConstants.OSIConnectWithCreds, value);
                    Save();
                }
                catch (Exception exception)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not set ConnectWithCreds setting in config file.", exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads and writes the isUploaded cell of the single OSIPIExtension row, with the same
        /// fallback on read and rethrow on write as the Settings flags.
        /// </summary>
        public bool IsExtensionUploaded
        {
            get
            {
                var value = ExtensionDefaults.IsUploaded;
                try
                {
                    var isUploadTable = ConfigTables[OSIPIConstants.OSIPIExtensionTable];
                    var valueCollection = isUploadTable.getFirstRow();
                    value = Convert.ToBoolean(valueCollection.getValue(OSIPIConstants.IsUploadedField));
                }
                catch (Exception exception)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not get IsUploaded value from configuration, using default.", exception);
                }
                return value;
            }
            set
            {
                try
                {
                    var isUploadTable = ConfigTables[OSIPIConstants.OSIPIExtensionTable];
                    var valueCollection = isUploadTable.getFirstRow();
                    valueCollection.SetBooleanValue(OSIPIConstants.IsUploadedField, value);
                    Save();
                }
                catch (Exception exception)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not set IsUploaded setting in config file.", exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Shares the OSIPIExtension row with IsExtensionUploaded and uses the same fallback and
        /// rethrow pattern.
        /// </summary>
        public bool IsThingCreated
        {
            get
            {
                var value = ExtensionDefaults.IsThingCreated;
                try
                {
                    var isUploadTable = ConfigTables[OSIPIConstants.OSIPIExtensionTable];
                    var valueCollection = isUploadTable.getFirstRow();
                    value = Convert.ToBoolean(valueCollection.getValue(OSIPIConstants.IsThingCreatedField));
                }
                catch (Exception exception)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not get IsThingCreated value from configuration, using default.", exception);
                }
                return value;
            }
            set
            {
                try
                {
                    var isUploadTable = ConfigTables[OSIPIConstants.OSIPIExtensionTable];
                    var valueCollection = isUploadTable.getFirstRow();
                    valueCollection.SetBooleanValue(OSIPIConstants.IsThingCreatedField, value);
                    Save();
                }
                catch (Exception exception)
                {
                    LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Could not set IsThingCreatedField setting in config file.", exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Whole-table access by name; these setters replace the registered table object without
        /// calling Save.
        /// </summary>
        public ConfigurationTable OSIElementAttributeConfigTable
        {
            get { return ConfigTables[OSIPIConstants.ElementAttributeConfigTable]; }
            set { ConfigTables[OSIPIConstants.ElementAttributeConfigTable] = value; }
        }

        public ConfigurationTable OSIPIPointConfigTable
        {
            get { return ConfigTables[OSIPIConstants.PIPointConfigTable]; }
            set { ConfigTables[OSIPIConstants.PIPointConfigTable] = value; }
        }

        public ConfigurationTable OSIPIVirtualDirectoriesTable
        {
            get { return ConfigTables[OSIPIConstants.VirtualDirectoriesTable]; }
            set { ConfigTables[OSIPIConstants.VirtualDirectoriesTable] = value; }
        }

        public ConfigurationTable OSIPIExtensionTable
        {
            get { return ConfigTables[OSIPIConstants.OSIPIExtensionTable]; }
            set { ConfigTables[OSIPIConstants.OSIPIExtensionTable] = value; }
        }

        /// <summary>
        /// Returns the name and path of the hierarchy-files entry, creating or repairing it as
        /// needed. Rows are scanned in order and the first whose name equals the default key wins.
        /// If its path is not an existing directory, the row is rewritten to the HierarchyFiles
        /// folder under ExecutionDirectory and saved, e.g. a row pointing at a deleted folder
        /// becomes ExecutionDirectory\HierarchyFiles. With no matching row, a default row is
        /// appended and saved. The default path itself is neither checked nor created here.
        /// </summary>
        public KeyValuePair<string,string> GetHierarchyFilesVirtualDirectory()
        {
            foreach(var row in OSIPIVirtualDirectoriesTable.getRows())
            {
                string directoryName = row.getStringValue(OSIPIConstants.NameField);
                if (directoryName == OSIPIDefaults.DefaultHierarchyFilesVirtualDirectory.Key)
                {
                    string directoryPath = row.getStringValue(OSIPIConstants.PathField);
                    // Directory.Exists also returns false for a null or empty path, so a row with
                    // no path is reset as well.
                    if (!Directory.Exists(directoryPath))
                    {
                        LoggerFactory.Log(Configuration.Log, TraceEventType.Warning, "Hierarchy Files directory doesn't exist, setting to default one");
                        directoryPath = OSIPIDefaults.DefaultHierarchyFilesVirtualDirectory.Value;
                        row.SetStringValue(OSIPIConstants.PathField, directoryPath);
                        // Persists the repaired path immediately, before returning it.
                        Save();
                    }

                return new KeyValuePair<string,string>(directoryName, directoryPath);
                }
            }

            // Reached only when no row matched: the default entry is appended so the next call
            // finds it in the loop above.
            ValueCollection values = new ValueCollection();
            values.Add(OSIPIConstants.NameField, new StringPrimitive(OSIPIDefaults.DefaultHierarchyFilesVirtualDirectory.Key));
            values.Add(OSIPIConstants.PathField, new StringPrimitive(OSIPIDefaults.DefaultHierarchyFilesVirtualDirectory.Value));
            var virtualDirectoriesTable = ConfigTables[OSIPIConstants.VirtualDirectoriesTable];
            virtualDirectoriesTable.addRow(values);
            Save();

            // The same name and path that were just stored in the new row.
            return OSIPIDefaults.DefaultHierarchyFilesVirtualDirectory;
        }
}
}
