/*
 * Publishes a gateway-level virtual thing whose three services report the things registered on its
 * client, the protocol version and the SDK version. The constructor passes the gateway name to the
 * base as both the thing's name and its description, then calls initializeFromAnnotations. The
 * service and result attributes on each method give the name, description and base type that its
 * result is published under.
 */
using System;
using com.quararex.common.utils;
using com.quararex.communications.client.things;
using com.quararex.common.exceptions;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using com.quararex.metadata.annotations;
using com.quararex.common;

namespace com.quararex.communications.client.things
{
    public class SDKGatewayThing : VirtualThing
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SDKGatewayThing"/> class with the specified name and description.
        /// </summary>
        /// <param name="gatewayName">The name of the Gateway thing.</param>
        /// <param name="client">the client to which this thing will be bound.</param>
        /// <exception cref="System.ArgumentException">name and/or client cannot be null.</exception>
        public SDKGatewayThing(string gatewayName, ConnectedThingClient client)
            : base(gatewayName, gatewayName, client)
        {
            this.initializeFromAnnotations();
        }

        /// <summary>
        /// Builds a fresh table on each call. An empty client gives a table that has both fields
        /// but no rows.
        /// </summary>
        [QuararexServiceDefinition(name = "GetRegisteredThings", description = "Get registered things")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INFOTABLE")]
        public InfoTable GetRegisteredThings()
        {
            InfoTable theTable = new InfoTable();
            // The row keys added below must match these two field names, "name" and "description".
            theTable.addField(new FieldDefinition("name", BaseTypes.STRING));
            theTable.addField(new FieldDefinition("description", BaseTypes.STRING));

            // Each VirtualThing held by the client becomes one row, holding its name and
            // description wrapped as StringPrimitive values.
            foreach (VirtualThing vThing in getClient().getThings().Values)
            {
                ValueCollection row = new ValueCollection();
                row.Add("name", new StringPrimitive(vThing.getName()));
                row.Add("description", new StringPrimitive(vThing.getDescription()));
                theTable.addRow(row);
            }

            return theTable;
        }

        [QuararexServiceDefinition(name = "GetSoftwareVersion", description = "Get protocol software version")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "INTEGER")]
        public int GetSoftwareVersion()
        {
            // Returns a constant, so the value is the same for every gateway and every call.
            return CommunicationsConstants.CURRENT_PROTOCOL_VERSION;
        }

        [QuararexServiceDefinition(name = "GetVersion", description = "Get SDK version")]
        [return: QuararexServiceResult(name = "result", description = "Result", baseType = "STRING")]
        public string GetVersion()
        {
            // A static call, so it does not depend on this thing or on its client.
            return BaseClient.getVersion();
        }
    }
}
