/*
 * Keeps the connector's connection settings, and any tables a subclass adds, as one JSON file
 * beside the program. The constructor loads that file when it exists. Otherwise it builds a
 * single-row "Connection" table with defaults, lets the subclass add its tables through
 * Initialize, and writes the file. Each typed property reads or writes a field of that one row,
 * and each setter calls Save at once, so the file holds the whole collection as last changed.
 */
using com.quararex.common.logging;
using com.quararex.Configuration;
using com.quararex.metadata;
using com.quararex.metadata.collections;
using com.quararex.types;
using com.quararex.types.collections;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;

namespace com.quararex.osipi
{
    /// <summary>
    /// The connector's settings: configuration tables kept as JSON in DefaultConfigFileName beside the program,
    /// made on the first start from the connection table and the tables of Initialize
    /// </summary>
    public abstract class Configuration
    {
        public static readonly TraceSource Log = LoggerFactory.getLogger(typeof(Configuration));

        /// <summary>
        /// Key of the connection table in ConfigTables; Connection reads the first row of this
        /// table.
        /// </summary>
        private const string ConnectionTable = "Connection";
        /// <summary>
        /// Marks a stored value as encrypted; GetPossiblyEncryptedString tests for it before
        /// decrypting.
        /// </summary>
        private const string EncryptedPrefix = "encrypted:";
        private readonly string _path;

        public ConfigurationTableCollection ConfigTables { get; private set; }

        protected Configuration()
        {
            // The path is built from the program's base directory, not the working directory, so a
            // service started elsewhere still finds the file.
            _path = Path.Combine(AppContext.BaseDirectory, DefaultConfigFileName);
            if (File.Exists(_path))
            {
                // An existing file is taken as it is and the constructor returns. Neither the
                // defaults below nor Initialize run, so every table comes from the file alone.
                ConfigTables = ConfigurationTableCollection.fromJSON(JObject.Parse(File.ReadAllText(_path)));
                return;
            }

            FieldDefinitionCollection fieldDefCollection = new FieldDefinitionCollection();
            fieldDefCollection.addFieldDefinition(new FieldDefinition("ServerAddress", "QuaraRex server address", BaseTypes.STRING));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("ServerPort", "QuaraRex server port", BaseTypes.INTEGER));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("AppKey", "QuaraRex application key", BaseTypes.STRING));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("ThingName", "Name of the remote thing", BaseTypes.STRING));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("GatewayName", "Name of the connected thing client gateway", BaseTypes.STRING));
            fieldDefCollection.addFieldDefinition(new FieldDefinition("DisableEncryption", "Connect without TLS", BaseTypes.BOOLEAN));
            ConfigurationTable configTable = new ConfigurationTable();
            configTable.setName(ConnectionTable);
            // Single row: every property below reads and writes the first row only.
            configTable.setMultiRow(false);
            configTable.setDataShape(new DataShapeDefinition(fieldDefCollection));
            ValueCollection vc = new ValueCollection();
            vc.SetStringValue("ServerAddress", "localhost");
            vc.SetIntegerValue("ServerPort", 8080);
            // Stored without the prefix, which GetPossiblyEncryptedString returns unchanged.
            vc.SetStringValue("AppKey", "");
            vc.SetStringValue("ThingName", DefaultThingName);
            vc.SetStringValue("GatewayName", DefaultConnectedThingClientGatewayName);
            vc.SetBooleanValue("DisableEncryption", false);
            configTable.addRow(vc);

            ConfigTables = new ConfigurationTableCollection();
            ConfigTables.Add(ConnectionTable, configTable);
            // Initialize runs after the connection table is in the collection and before the first
            // Save, so the file written on first start already holds the subclass's tables.
            Initialize(ConfigTables);
            Save();
        }

        /// <summary>
        /// Called from the base constructor, before the subclass constructor's body runs, so it and
        /// the Default properties read by the constructor must not rely on state that body sets.
        /// </summary>
        protected abstract void Initialize(ConfigurationTableCollection configTables);

        protected abstract string DefaultConfigFileName { get; }

        protected abstract string DefaultConnectedThingClientGatewayName { get; }

        protected abstract string DefaultThingName { get; }

        protected abstract string DefaultWindowsServiceName { get; }

        protected abstract string DefaultWindowsServiceDescription { get; }

        protected abstract string DefaultWindowsServiceDisplayName { get; }

        protected abstract string DefaultWindowsServicesStartMode { get; }

        /// <summary>
        /// Looked up again on each access, so a setter's change to the row is seen by every later
        /// getter.
        /// </summary>
        private ValueCollection Connection
        {
            get { return ConfigTables[ConnectionTable].getFirstRow(); }
        }

        public string ServerAddress
        {
            get { return Connection.getStringValue("ServerAddress"); }
            set { Connection.SetStringValue("ServerAddress", value); Save(); }
        }

        public int ServerPort
        {
            get { return Convert.ToInt32(Connection.getValue("ServerPort")); }
            set { Connection.SetIntegerValue("ServerPort", value); Save(); }
        }

        public string AppKey
        {
            // A prefixed value is decrypted; a plain one, such as a key typed into the file by
            // hand, is returned as it is.
            get { return GetPossiblyEncryptedString(Connection, "AppKey"); }
            // Stored as "encrypted:" plus the Base64 text from Crypto.Encrypt; a null or empty key
            // is stored as given.
            set { Connection.SetStringValue("AppKey", Encrypt(value)); Save(); }
        }

        public string ThingName
        {
            get
            {
                string thingName = Connection.getStringValue("ThingName");
                // Null or empty in the file falls back to the subclass's default name.
                return string.IsNullOrEmpty(thingName) ? DefaultThingName : thingName;
            }
            set { Connection.SetStringValue("ThingName", value); Save(); }
        }

        public string GatewayName
        {
            get
            {
                string gatewayName = Connection.getStringValue("GatewayName");
                // There is no setter, so the name changes only through the file; null or empty
                // falls back to the subclass's default.
                return string.IsNullOrEmpty(gatewayName) ? DefaultConnectedThingClientGatewayName : gatewayName;
            }
        }

        public bool DisableEncryption
        {
            get { return Convert.ToBoolean(Connection.getValue("DisableEncryption")); }
            set { Connection.SetBooleanValue("DisableEncryption", value); Save(); }
        }

        /// <summary>
        /// Encrypts a setting's value; GetPossiblyEncryptedString reads it back plain, and reads plain values as they are
        /// </summary>
        protected string Encrypt(string value)
        {
            // For example, "abc" becomes "encrypted:" followed by Base64 of a 16-byte IV and 16
            // bytes of cipher text.
            return string.IsNullOrEmpty(value) ? value : EncryptedPrefix + Crypto.Encrypt(value);
        }

        protected string GetPossiblyEncryptedString(ValueCollection row, string name)
        {
            string value = row.getStringValue(name);
            // A null value yields null, and a value without the prefix is returned unchanged.
            return value != null && value.StartsWith(EncryptedPrefix) ? Crypto.Decrypt(value.Substring(EncryptedPrefix.Length)) : value;
        }

        public void Save()
        {
            // Locking the collection keeps setters on different threads from writing the file at
            // the same time.
            lock (ConfigTables)
            {
                // Rewrites the whole file from the in-memory tables on each call.
                File.WriteAllText(_path, ConfigTables.toJSON().ToString());
            }
        }
    }
}
