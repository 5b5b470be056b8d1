/*
 * Bridges managed code to the native twApi.dll through P/Invoke and converts data and errors in
 * both directions. The static constructor first points the Windows DLL search path at a tw\x64 or
 * tw\x86 folder beside the assembly. Initialize then configures logging, static settings, the core
 * API, security settings, callbacks and proxy, in that order, under _initLock. After that, the
 * connect, bind, register, read, write, invoke and fire wrappers call native code and turn nonzero
 * return codes into TwApiException, going through ShouldThrow where offline-store writes may be
 * tolerated. Native code calls back through delegates kept in static fields, finds the request
 * handler through GCHandle pointers passed as userdata, and exchanges values as twWDataBlock
 * structs that point at serialized bytes in CoTaskMem; Shutdown tears the native side down and
 * then frees every tracked handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.common.logging;
using com.quararex.communications.common;
using com.quararex.communications.client.things;
using com.quararex.communications.client.things.filetransfer;
using com.quararex.metadata;
using com.quararex.relationships;
using com.quararex.types.data.util;
using com.quararex.types.primitives;
using com.quararex.types;
using QuararexEntityTypes = com.quararex.relationships.RelationshipTypes.QuararexEntityTypes;

namespace com.quararex.communications.client
{
    /// <summary>
    /// Wrapper for the C-SDK initialization call.
    /// </summary>
    internal static class TwApiWrapper
    {
        /// <summary>
        /// The members take the values 0 through 6 in declaration order, and those integers are
        /// what twW_SetLoggerProperties receives and what the log callback passes back, so
        /// reordering or inserting members changes the levels exchanged with native code.
        /// </summary>
        private enum TwApiLogLevel
        {
            TW_TRACE,
			TW_DEBUG,
            TW_INFO,
            TW_WARN,
            TW_ERROR,
            TW_FORCE,
            TW_AUDIT
        };

        #region P/Invoke declarations

        /// <summary>
        /// Win32 call that puts a folder ahead of the default DLL search locations; SetLastError
        /// lets SetPathOfCoreLibrary read the failure code with Marshal.GetLastWin32Error when it
        /// returns false.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDllDirectory(string path);

        /// <summary>
        /// Strings are marshaled as ANSI char pointers and autoreconnect is sent as a byte (0 or 1
        /// from Convert.ToByte). Initialize treats any nonzero return as failure.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twApi_Initialize([MarshalAs(UnmanagedType.LPStr)] string host, UInt16 port,
                                                     [MarshalAs(UnmanagedType.LPStr)] string resource,
                                                     [MarshalAs(UnmanagedType.LPStr)] string app_key,
                                                     [MarshalAs(UnmanagedType.LPStr)] string gatewayName,
                                                     UInt32 messageChunkSize,
                                                     UInt16 frameSize,
                                                     byte autoreconnect);

        /// <summary>
        /// Connect widens its short retries argument to this Int32, and a nonzero return becomes a
        /// TwApiException.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twApi_Connect(UInt32 timeout, Int32 retries);

        /// <summary>
        /// The reason text is marshaled as an ANSI string; Disconnect throws on any nonzero return.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twApi_Disconnect([MarshalAs(UnmanagedType.LPStr)] string reason);

        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void twApi_DisableEncryption();

        /// <summary>
        /// Called by SetProxyInfo when no proxy is configured; a nonzero return becomes a
        /// TwApiException.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twApi_ClearProxyInfo();

        /// <summary>
        /// User and pass arrive as null when the proxy claims lack those keys, so native code
        /// receives null pointers for them.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twApi_SetProxyInfo([MarshalAs(UnmanagedType.LPStr)] string host, UInt16 port,
                                                       [MarshalAs(UnmanagedType.LPStr)] string user,
                                                       [MarshalAs(UnmanagedType.LPStr)] string pass);

        /// <summary>
        /// Returns a byte that the wrappers turn into a bool with Convert.ToBoolean, so any nonzero
        /// value counts as connected.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern byte twApi_isConnected();

        /// <summary>
        /// Read by IsConnectionInProgress through the same nonzero-is-true rule.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern byte twApi_ConnectionInProgress();

        /// <summary>
        /// Shutdown calls this through StopConnectionAttempt before tearing down the file-transfer
        /// and tunnel managers, and its return code is not inspected.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twApi_StopConnectionAttempt();

        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twApi_BindThing([MarshalAs(UnmanagedType.LPStr)] string entityName);

        /// <summary>
        /// BindThing calls this variant, so things are bound without the default services.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twApi_BindThingWithoutDefaultServices([MarshalAs(UnmanagedType.LPStr)] string entityName);

        /// <summary>
        /// The managed string array is marshaled as an array of ANSI string pointers, and size
        /// tells native code how many entries to read.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twWApi_BindThingsWithoutDefaultServices(String[] astr, Int32 size);

        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twApi_UnbindThing([MarshalAs(UnmanagedType.LPStr)] string entityName);

        #region Tunnel Methods

        /// <summary>
        /// Internal so tunnel code elsewhere can create the native tunnel manager; the
        /// TwTunnelDelegate passed as cb is handed to native code, so its owner must keep it
        /// reachable for as long as native code may call it.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twWTunnelManager_Create([MarshalAs(UnmanagedType.LPStr)] string host, Int16 port,
                                                             [MarshalAs(UnmanagedType.LPStr)] string appkey,
                                                             Byte allowSelfSignedCert, Byte disableCertValidation,
                                                             [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_cn, 
                                                             [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_o,
                                                             [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_ou,
                                                             [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_cn,
                                                             [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_o,
                                                             [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_ou,
                                                             [MarshalAs(UnmanagedType.LPStr)] string serverCertFilePath, Int32 serverCertType,
                                                             [MarshalAs(UnmanagedType.LPStr)] string clientCertFilePath,
                                                             [MarshalAs(UnmanagedType.LPStr)] string clientKeyFilePath,
                                                             [MarshalAs(UnmanagedType.LPStr)] string clientKeyPassphrase, Int32 clientKeyType, TwTunnelDelegate cb);

        /// <summary>
        /// Tunnel-specific counterpart of twApi_SetProxyInfo, taking the same host, port, user and
        /// pass arguments.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twTunnelManager_SetProxyInfo([MarshalAs(UnmanagedType.LPStr)] string host, UInt16 port,
                                                            [MarshalAs(UnmanagedType.LPStr)] string user,
                                                            [MarshalAs(UnmanagedType.LPStr)] string pass);

        /// <summary>
        /// Initialize also calls this before applying the proxy settings.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void twWTunnelManager_Delete();

        /// <summary>
        /// Stops one tunnel by its id and passes msg along with the stop request.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twTunnelManager_StopTunnel([MarshalAs(UnmanagedType.LPStr)] string id,
                                                                [MarshalAs(UnmanagedType.LPStr)] string msg);

        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twTunnelManager_StopAllTunnels();

        /// <summary>
        /// Passes a new host, port and app key to the tunnel manager.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twTunnelManager_UpdateTunnelServerInfo([MarshalAs(UnmanagedType.LPStr)] string host, UInt16 port,
                                                                      [MarshalAs(UnmanagedType.LPStr)] string appkey);
        #endregion
        #region File Transfer Methods

        /// <summary>
        /// Creates the native file manager with block, size, checksum-block and timeout limits plus
        /// a staging directory; the TwWFileTransferDelegate has the same lifetime rule as other
        /// callbacks passed to native code.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twWFileManager_Create(uint blockSize, ulong maxFileSize, UInt16 md5BblockSize, uint timeout, [MarshalAs (UnmanagedType.LPStr)] string stagingDir,
                                                           TwWFileTransferDelegate cb);

        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern void twWFileManager_Delete();

        /// <summary>
        /// The directory name and path go across as raw byte arrays rather than marshaled strings,
        /// so native code receives exactly the bytes the caller builds.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twFileManager_AddVirtualDir([MarshalAs(UnmanagedType.LPStr)] string thingName,
                                                                [MarshalAs(UnmanagedType.LPArray)] Byte[] dirName,
                                                                [MarshalAs(UnmanagedType.LPArray)] Byte[] path);

        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twFileManager_RemoveVirtualDir([MarshalAs(UnmanagedType.LPStr)] string thingName,
                                                                    [MarshalAs(UnmanagedType.LPStr)] string dirName);

        /// <summary>
        /// The tid argument is passed by reference as an ANSI string, so native code can hand a
        /// transfer id back to the caller; asynch is a 0 or 1 byte.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twWFileManager_SendFile([MarshalAs(UnmanagedType.LPStr)] string sourceRepo,
                                                             [MarshalAs(UnmanagedType.LPStr)] string sourcePath,
                                                             [MarshalAs(UnmanagedType.LPStr)] string sourceFile,
                                                             [MarshalAs(UnmanagedType.LPStr)] string targetRepo,
                                                             [MarshalAs(UnmanagedType.LPStr)] string targetPath,
                                                             [MarshalAs(UnmanagedType.LPStr)] string targetFile,
                                                             uint timeOut, byte asynch, [MarshalAs(UnmanagedType.LPStr)] ref string tid);

        /// <summary>
        /// Mirrors twWFileManager_SendFile with the transfer running the other way, and the same
        /// by-reference tid.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twWFileManager_GetFile([MarshalAs(UnmanagedType.LPStr)] string sourceRepo,
                                                            [MarshalAs(UnmanagedType.LPStr)] string sourcePath,
                                                            [MarshalAs(UnmanagedType.LPStr)] string sourceFile,
                                                            [MarshalAs(UnmanagedType.LPStr)] string targetRepo,
                                                            [MarshalAs(UnmanagedType.LPStr)] string targetPath,
                                                            [MarshalAs(UnmanagedType.LPStr)] string targetFile,
                                                            uint timeOut, byte asynch, [MarshalAs(UnmanagedType.LPStr)] ref string tid);

        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal static extern Int32 twFileManager_CheckStalledTransfers();
        #endregion

        // Retrieves errorDesc with table reference set from c sdk
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void twW_DescriptionForErrorCode(int code, ref IntPtr description);

        /// <summary>
        /// Initialize calls this only after twApi_Initialize has succeeded; all certificate and
        /// X.509 strings may be null when their info objects were defaulted.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twW_SetApiProperties(Byte allowSelfSignedCert, Byte disableCertValidation,
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_cn, 
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_o,
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldSubject_ou,
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_cn,
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_o,
                                                        [MarshalAs(UnmanagedType.LPStr)] string x509FieldIssuer_ou,
                                                        [MarshalAs(UnmanagedType.LPStr)] string serverCertFilePath, Int32 serverCertType,
                                                        [MarshalAs(UnmanagedType.LPStr)] string clientCertFilePath,
                                                        [MarshalAs(UnmanagedType.LPStr)] string clientKeyFilePath,
                                                        [MarshalAs(UnmanagedType.LPStr)] string clientKeyPassphrase, Int32 clientKeyType,
                                                        uint idlePingRate, Byte dutyCycle, uint dutyCyclePeriod, uint msgHandlerThreadCount, uint apiTaskerThreadCount);

        /// <summary>
        /// Initialize calls this before twApi_Initialize, and it returns nothing, so these settings
        /// cannot be reported as failed.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void twW_SetStaticApiProperties(uint maxMessageSize, uint messageTimeout, uint pongTimeout,
                                                             uint staleMsgCleanupRate, UInt16 streamBlockSize,
                                                             uint offlineMsgQueueSize, [MarshalAs(UnmanagedType.LPStr)] string offlineMsgStoreDir,
                                                             uint maxConnectDelay, uint connectRetryInterval, uint maxMessages,
                                                             uint socketReadTimeout, [MarshalAs(UnmanagedType.LPStr)] string fileTransferStagingDir);

        // Binds to the platform
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twW_SetOnBindCallbackFunction([MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                                   TwBindDelegate onBind);

        // Sets Callbacks for functions defined in virtualthing
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twW_SetApiCallbackFunctions(TwEventDelegate onConnect,
                                                                TwEventDelegate onClose,
                                                                TwAuthDelegate onAuthenticated,
                                                                TwWPropertyReadRequestDelegate onPropertyRead,
                                                                TwWPropertyWriteRequestDelegate onPropertyWrite,
                                                                TwWServiceRequestDelegate onServiceRequest);

        /// <summary>
        /// The level goes across as the integer value of TwApiLogLevel, and the OnLog delegate
        /// becomes the sink for native log lines.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twW_SetLoggerProperties(TwApiLogLevel level, Byte isVerboseEnabled,
                                                            TwLogMessageDelegate onLogMessage);

        /// <summary>
        /// regList is passed by reference so native code reads the struct in place, and userdata is
        /// the GCHandle pointer that later comes back to the property callbacks.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twWApi_RegisterProperties(Int32 entityType,
                                                              [MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                              ref twWRegInfoList regList, IntPtr userdata);

        /// <summary>
        /// Same shape as property registration plus a byte flag; RegisterServices always passes 1
        /// for it.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twWApi_RegisterServices(Int32 entityType,
                                                            [MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                            ref twWRegInfoList regList, IntPtr userdata,
                                                            Byte autoRegisterStandardServices);

        /// <summary>
        /// On return dataBlock may point at a CoTaskMem twWDataBlock that ReadProperty decodes and
        /// frees.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twWApi_ReadProperty(Int32 entityType, [MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                        [MarshalAs(UnmanagedType.LPStr)] string propertyName,
                                                        ref IntPtr dataBlock, Int32 timeout, Byte forceConnect);

        /// <summary>
        /// paramsBlock is the CoTaskMem pointer built by DataBlockFromCopiedObjectConverter and is
        /// only valid until that converter is disposed.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twWApi_WriteProperty(Int32 entityType, [MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                         [MarshalAs(UnmanagedType.LPStr)] string propertyName,
                                                         IntPtr paramsBlock, Int32 timeout, Byte forceConnect);

        /// <summary>
        /// Takes a parameter block in and may return a result block through dataBlock, which
        /// InvokeService decodes and frees.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twWApi_InvokeService(Int32 entityType, [MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                         [MarshalAs(UnmanagedType.LPStr)] string serviceName,
                                                         IntPtr paramsBlock, ref IntPtr dataBlock, Int32 timeout,
                                                         Byte forceConnect);

        /// <summary>
        /// Same parameter convention as twWApi_WriteProperty, with no result block.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern Int32 twWApi_FireEvent(Int32 entityType, [MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                     [MarshalAs(UnmanagedType.LPStr)] string eventName,
                                                     IntPtr paramsBlock, Int32 timeout, Byte forceConnect);

        /// <summary>
        /// Shutdown calls this before freeing the GCHandles whose pointers were given to native
        /// code as userdata.
        /// </summary>
        [DllImport("twApi.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern void twWApi_Delete();

        #endregion

        /// <summary>
        /// Public face of _bound; OnBound raises it on a new thread with BindEventArgs carrying the
        /// entity name and bound state.
        /// </summary>
        internal static event EventHandler Bound
        {
            add
            {
                _bound += value;
            }
            remove
            {
                _bound -= value;
            }
        }

        /// <summary>
        /// Backing delegate for Bound; null until a subscriber is added, which the ?. in OnBound
        /// allows for.
        /// </summary>
        private static event EventHandler _bound;
        /// <summary>
        /// The one nonzero return code that ShouldThrow can ignore, when the caller passes
        /// throwOnOfflineSave as false.
        /// </summary>
        internal const int TW_WROTE_TO_OFFLINE_MSG_STORE = 308;
        /// <summary>
        /// Raised on a new thread each time native code reports a connection through OnConnected.
        /// </summary>
        internal static event EventHandler Connected
        {
            add
            {
                _connected += value;
            }
            remove
            {
                _connected -= value;
            }
        }

        private static event EventHandler _connected;

        /// <summary>
        /// Raised on a new thread each time native code reports a closed connection through
        /// OnClosed.
        /// </summary>
        internal static event EventHandler Closed
        {
            add
            {
                _closed += value;
            }
            remove
            {
                _closed -= value;
            }
        }

        private static event EventHandler _closed;

        /// <summary>
        /// Raised on a new thread from OnAuthenticated, without the credential type or value native
        /// code supplied.
        /// </summary>
        internal static event EventHandler Authenticated
        {
            add
            {
                _authenticated += value;
            }
            remove
            {
                _authenticated -= value;
            }
        }

        private static event EventHandler _authenticated;

        #region TWApi callback handlers

        /// <summary>
        /// Callback delegates are held in static readonly fields so they stay reachable for as long
        /// as native code holds their function pointers; a delegate that had been collected would
        /// leave native code calling freed memory.
        /// </summary>
        private static readonly TwWPropertyReadRequestDelegate OnPropertyRead = TwWPropertyReadRequestCallback;

        /// <summary>
        /// Handles a native property-write request: userdata is unwrapped to the IRequestHandler
        /// registered by RegisterProperties, the incoming block is decoded, and the handler's
        /// status code is returned as an integer.
        /// </summary>
        private static readonly TwWPropertyWriteRequestDelegate OnPropertyWrite = (entityName, propertyName, dataBlock, userdata) =>
        {
            // Stays STATUS_INTERNAL_ERROR unless the handler runs and returns its own status, so a
            // missing handler or an exception reports an internal error.
            var result = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;

            try
            {
                var handler = ConvertToObject<IRequestHandler>(userdata);
                if (handler != null)
                {
                    // false leaves the incoming block unfreed, since it belongs to the native
                    // caller.
                    using (var converter = new DataBlockToObjectConverter(dataBlock, false))
                    {
                        var data = converter.GetObject<InfoTable>();
                        // A null InfoTable is only logged; the handler is still called with null
                        // and decides what to do with it.
                        if (data == null)
                        {
                            LoggerFactory.Log(LOG, TraceEventType.Information, "OnPropertyWrite: The dataBlock contained a null InfoTable value for property write APIRequest. EntityName: {0} PropertyName: {1}", entityName, propertyName);
                        }

                        result = handler.handlePropertyWrite(entityName, propertyName, data);
                    }
                }
                else
                {
                    LoggerFactory.Log(LOG, TraceEventType.Error, "OnPropertyWrite: Error could not retrieve IRequestHandler from object (userdata). EntityName: {0} PropertyName: {1}", entityName, propertyName);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Log(LOG, TraceEventType.Error, "OnPropertyWrite: Exception while processing Property Write APIRequest. {0} EntityName: {1} PropertyName: {2} {3}", ex.Message, entityName, propertyName, ex);
                result = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            }

            // binaryCode turns the status enum into the integer the native caller expects.
            return result.binaryCode();
        };

        private static readonly TwWServiceRequestDelegate OnServiceRequest = TwWServiceRequestCallback;

        /// <summary>
        /// isBound is a single ANSI char, so any nonzero value means bound; the event runs on a new
        /// thread so the native callback returns without waiting for subscribers, and the data
        /// pointer is ignored.
        /// </summary>
        private static readonly TwBindDelegate OnBound = (entityName, isBound, data) => new Thread(() => _bound?.Invoke(null, new BindEventArgs(entityName, isBound != '\0'))).Start();

        /// <summary>
        /// The socket pointer and message data are ignored; 0 is returned at once and subscribers
        /// run on their own thread.
        /// </summary>
        private static readonly TwEventDelegate OnConnected = (ws, data, length) =>
        {
            new Thread(() => _connected?.Invoke(null, EventArgs.Empty)).Start();
            return 0;
        };

        private static readonly TwEventDelegate OnClosed = (ws, data, length) =>
        {
            new Thread(() => _closed?.Invoke(null, EventArgs.Empty)).Start();
            return 0;
        };

        /// <summary>
        /// Credential type, value and userdata are discarded; subscribers learn only that
        /// authentication happened.
        /// </summary>
        private static readonly TwAuthDelegate OnAuthenticated = (type, value, userdata) => new Thread(() => _authenticated?.Invoke(null, EventArgs.Empty)).Start();


        /// <summary>
        /// Native log lines are reissued through the managed trace source at the mapped event type,
        /// and the native timestamp is dropped.
        /// </summary>
        private static readonly TwLogMessageDelegate OnLog = (level, timestamp, message) =>
        {
            var eventType = ConvertTwApiLogLevelToTraceEventType(level);

            // Log Message directly from C code, including file and line number info.
            LoggerFactory.Log(LOG, eventType, "[{0}] {1}", eventType, message);
        };

        #endregion

        /// <summary>
        /// Static field initializers run before the static constructor body, so LOG already exists
        /// when SetPathOfCoreLibrary logs; its Switch.Level also sets the native log level in
        /// ConfigureTwApiLogger.
        /// </summary>
        private static readonly TraceSource LOG = LoggerFactory.getLogger(typeof (TwApiWrapper));

        /// <summary>
        /// Read and written under _initLock by Initialize and Shutdown; it is set to true only
        /// after every initialization step has succeeded.
        /// </summary>
        private static bool _isInitialized;
        private static readonly object _initLock = new object();
        private static readonly object _requestHandlerLock = new object();
        /// <summary>
        /// Keeps one GCHandle per handler object, so registering the same handler for properties
        /// and services, or for several things, yields the same userdata pointer; Shutdown frees
        /// them all.
        /// </summary>
        private static readonly IDictionary<IRequestHandler, GCHandle> RequestHandlers = new Dictionary<IRequestHandler, GCHandle>();
        private static readonly object _handlesLock = new object();
        /// <summary>
        /// Holds handles for objects that are not request handlers; ConvertToIntPtr allocates a
        /// fresh one on every call.
        /// </summary>
        private static readonly IList<GCHandle> Handles = new List<GCHandle>();


        /// <summary>
        /// Any exception here surfaces later as a TypeInitializationException and leaves the whole
        /// class unusable for the rest of the process.
        /// </summary>
        static TwApiWrapper()
        {
            // We must set the path to the core library before
            // any pInvoke calls because the operating system
            // may try to load the library as soon as any
            // calls are made with the DllImportSearchPath.UseDllDirectory flag set.
            SetPathOfCoreLibrary();
        }

        /// <summary>
        /// Determine where the core library file resides and add
        /// its path as a more dominant location to look for the
        /// library.  Using this approach rather than copying the
        /// core library file to the output directory or adding the
        /// library as a link.  This decision is necessary because
        /// ClickOnce applications don't allow non-referenced files
        /// in their output directories.
        /// </summary>
        private static void SetPathOfCoreLibrary()
        {
            // On other platforms no search path is set, so the native library is found by the
            // default loader rules.
            if (!OperatingSystem.IsWindows()) return;
            string pathToCore = null;

            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // Assembly.Location is an empty string for an assembly loaded from bytes, which
                // ends in the exception below.
                pathToCore = Path.GetDirectoryName(assembly.Location);
                if (string.IsNullOrEmpty(pathToCore))
                {
                    throw new ApplicationException("Initializaion error: unable to determine current working directory path in order to load core librabry.");
                }

                // IntPtr.Size is 8 in a 64-bit process, so an assembly in folder D gives D\tw\x64,
                // and in a 32-bit process D\tw\x86.
                pathToCore = Path.Combine(pathToCore, IntPtr.Size == 8 ? @"tw\x64" : @"tw\x86");

                // A false return is turned into a Win32Exception that carries the last Win32 error
                // code.
                if (!SetDllDirectory(pathToCore))
                {
                    var errorCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(string.Format("Initializaion error: unable to add search path [{0}] in order to load core library. SetDllDirectory() return code: {1}", pathToCore, errorCode));
                }

                string coreLibraryFile = Path.Combine(pathToCore, "twApi.dll");
                // A missing file is only logged as Critical and not thrown; the first P/Invoke
                // into twApi.dll is then where loading fails. Flush writes the message out before
                // that happens.
                if ( ! File.Exists(coreLibraryFile) )
                {
                    LoggerFactory.Log(LOG, TraceEventType.Critical, "Initializaion warning: the core library was not found at path [{0}].", coreLibraryFile);
                    LOG.Flush();
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Log(LOG, TraceEventType.Critical, string.Format("Initializaion error: could not load core library using path [{0}].", pathToCore), ex);
                LOG.Flush();
                throw;
            }
        }

        /// <summary>
        /// Registers an IRequestHandler object.  
        /// NOTE: This method is for use only with unit testing since the
        /// RequestHandler initialization does not occur outside of testing.
        /// </summary>
        /// <param name="handler"></param>
        internal static void RegisterRequestHandler(IRequestHandler handler)
        {
            // A null handler is ignored rather than given a handle.
            if (handler == null)
            {
                return;
            }

            // Only the side effect is wanted: the handler gets its GCHandle entry in
            // RequestHandlers, and the returned pointer is discarded.
            ConvertToIntPtr(handler);
        }

        /// <summary>
        /// Runs the whole native setup once: parse the Uri, get the app key, set up logging, set
        /// static properties, initialize, set security properties, register callbacks, then apply
        /// the proxy. All of it runs under _initLock so concurrent callers wait for one setup.
        /// </summary>
        internal static void Initialize(ClientConfigurator config)
        {
            lock (_initLock)
            {
                try
                {
                    // A second call returns without reading config, so new settings only take
                    // effect after Shutdown clears the flag.
                    if (_isInitialized)
                    {
                        return;
                    }

                    // Split off the host and port and resource portion of the Uri
                    if (string.IsNullOrEmpty(config.Uri))
                    {
                        throw new ArgumentException("The Uri property on the ClientConfigurator object cannot be null or empty.");
                    }

                    // The Uri constructor throws UriFormatException for text it cannot parse,
                    // which reaches the catch below and is rethrown.
                    var uri = new Uri(config.Uri);

                    string host = uri.Host;
                    if (string.IsNullOrEmpty(host))
                    {
                        throw new ArgumentException("The Host fragment of the Uri property on the ClientConfigurator object cannot be null or empty.");
                    }

                    // Uri.Port is -1 when the Uri has no port and its scheme has no default, and
                    // that case falls back to ClientConfigurator.DefaultPort.
                    int rawPort = uri.Port;
                    if (rawPort < 1)
                    {
                        LoggerFactory.Log(LOG, TraceEventType.Warning, "The specified port number {0} is invalid. Using default port {1}.", rawPort, ClientConfigurator.DefaultPort);
                        rawPort = ClientConfigurator.DefaultPort;
                    }
                    UInt16 port = Convert.ToUInt16(rawPort);

                    // AbsolutePath is everything after the authority; for example a Uri with host
                    // h, port 8443 and path /a/b sends host h, port 8443 and resource /a/b to
                    // twApi_Initialize.
                    string resource = uri.AbsolutePath;
                    if (string.IsNullOrEmpty(resource))
                    {
                        LoggerFactory.Log(LOG, TraceEventType.Warning, "The Resource fragment of the Uri property on the ClientConfigurator object cannot be null or empty. Using default resource {0}", ClientConfigurator.DefaultResource);
                        resource = ClientConfigurator.DefaultResource;
                    }

                    // Split off the AppKey from the security claims
                    string appKey = null;
                    // The app key is taken only from the PARAM_APPKEY security claim; with no
                    // claims, or an empty value, initialization stops with an ArgumentException.
                    var securityClaims = config.getSecurityClaims();
                    if (securityClaims != null && securityClaims.hasClaims() && securityClaims.getClaims().ContainsKey(RESTAPIConstants.PARAM_APPKEY))
                    {
                        appKey = securityClaims.getClaims()[RESTAPIConstants.PARAM_APPKEY];
                    }
                    if (string.IsNullOrEmpty(appKey))
                    {
                        throw new ArgumentException("An AppKey must be specified in the ClientConfigurator object.");
                    }

                    // Configure log levels--do this before the API is initialized
                    ConfigureTwApiLogger();

                    UInt32 reconnectInterval = 0;
                    // Values below 1000 are read as seconds and values of 1000 or more as
                    // milliseconds: 5 becomes 5000, 2500 stays 2500, and 0 stays 0. Multiplying a
                    // value under 1000 by 1000 cannot overflow a uint.
                    if (config.ReconnectInterval > 0)
                    {
                        reconnectInterval = config.ReconnectInterval >= 1000 ? config.ReconnectInterval : config.ReconnectInterval * 1000;
                    }
                    // The staging directory comes from a default FileTransferInfo and not from
                    // config, so it is the same for every configuration.
                    twW_SetStaticApiProperties(config.MaxMessageSize, config.MessageTimeout, config.PongTimeout,
                                               config.StaleMsgCleanupRate, config.StreamBlockSize,
                                               config.OfflineMsgQueueSize, config.OfflineMsgStoreDir,
                                               config.MaxConnectDelay, reconnectInterval, config.MaxMessages,
                                               config.SocketReadTimeout, new FileTransferInfo().StagingDir);

                    // Initialize the API

                    var init = twApi_Initialize(host, port, resource, appKey, config.getName(), config.MessageChunkSize, config.MessageFrameSize, Convert.ToByte(config.AutoReconnect));
                    // The TwApiException carries the native code and logs the formatted detail
                    // through LOG.
                    if (init != 0)
                    {
                        throw new TwApiException(init, "Error initializing the API.", LOG, "twApi_Initialize returned {0}.", init);
                    }

                    // Configure remaining options
                    UInt32 pingRate = 0;
                    // Uses the same seconds-or-milliseconds rule as the reconnect interval, so 30
                    // becomes 30000 and 0 leaves the idle ping rate at 0.
                    if (config.IdlePingRate > 0)
                    {
                        pingRate = config.IdlePingRate >= 1000 ? config.IdlePingRate : config.IdlePingRate * 1000;
                    }
                    // Null sub-configurations are replaced with default instances so the field
                    // reads below never hit a null object; their null or default fields are passed
                    // to native code as they stand.
                    var serverCertInfo = config.ServerCertFileInfo ?? new CertFileInfo();
                    var clientCertInfo = config.ClientCertFileInfo ?? new CertFileInfo();
                    var keyInfo = config.ClientKeyFileInfo ?? new KeyFileInfo();
                    var x509Info = config.X509FieldsInfo ?? new X509FieldsInfo();
                    var dutyCycleInfo = config.DutyCycleInfo ?? new DutyCycleInfo();

                    // This second native call reuses init for its result; only the client
                    // certificate path is taken from clientCertInfo.
                    init = twW_SetApiProperties(Convert.ToByte(config.AllowSelfSignedCertificates), Convert.ToByte(config.DisableCertValidation),
                                                x509Info.Subject_cn, x509Info.Subject_o, x509Info.Subject_ou, x509Info.Issuer_cn, x509Info.Issuer_o, x509Info.Issuer_ou,
                                                serverCertInfo.FilePath, serverCertInfo.CertType, clientCertInfo.FilePath, 
                                                keyInfo.FilePath, keyInfo.Passphrase, keyInfo.KeyType,
                                                pingRate,
                                                dutyCycleInfo.DutyCycle, dutyCycleInfo.Period,
                                                config.MaxMsgHandlerThreadCount, config.MaxApiTaskerThreadCount);
                    if (init != 0)
                    {
                        throw new TwApiException(init, "Error configuring the API settings after initialization.", LOG, "twW_SetApiProperties returned {0}.", init);
                    }

                    // Set API callbacks
                    init = twW_SetApiCallbackFunctions(OnConnected, OnClosed, OnAuthenticated, OnPropertyRead,
                                                       OnPropertyWrite, OnServiceRequest);
                    // The six delegates passed here are the static fields above, which keeps them
                    // alive after registration.
                    if (init != 0)
                    {
                        throw new TwApiException(init, "Error configuring API callback functions.", LOG, "twW_SetApiCallbackFunctions returned {0}.", init);
                    }

                    // OnBound is passed as the bind callback, with a null entity name, and native
                    // bind notifications become the Bound event.
                    init = twW_SetOnBindCallbackFunction(null, OnBound);

                    twWTunnelManager_Delete();

                    // Set up proxy configuration, if necessary
                    SetProxyInfo(config.ProxyInfo);

                    // The flag is set last, so an exception at any earlier step leaves the class
                    // uninitialized and a later call runs the whole sequence again.
                    _isInitialized = true;
                }
                catch (Exception ex)
                {
                    // Failure clears the flag, logs, and rethrows the original exception to the
                    // caller.
                    _isInitialized = false;
                    LoggerFactory.Log(LOG, TraceEventType.Error, "Error initializing the .NET SDK.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Tears down in a fixed order: the connection attempt, the file-transfer manager, the
        /// tunnel manager, the native API, and only then the GCHandles, once the native API that
        /// received their pointers as userdata has been deleted.
        /// </summary>
        internal static void Shutdown()
        {
            lock (_initLock)
            {
                try
                {
                    // The flag is cleared first, so it reads false even if a later step throws.
                    _isInitialized = false;

                    LoggerFactory.Log(LOG, TraceEventType.Verbose, "Shutdown called on API.");

                    StopConnectionAttempt();

                    FileTransferVirtualThing.ShutdownFileTransferManager();
                    TunnelManager.Instance.Shutdown();
                    twWApi_Delete();
                    // Each handle is freed under its own lock, and the list is then cleared so no
                    // freed handle stays reachable through it.
                    lock (_handlesLock)
                    {
                        foreach (var handle in Handles)
                        {
                            handle.Free();
                        }
                        Handles.Clear();
                    }
                    // Clearing the dictionary means a handler registered after Shutdown gets a new
                    // GCHandle from ConvertToIntPtr.
                    lock(_requestHandlerLock)
                    {
                        foreach (var handle in RequestHandlers.Values)
                        {
                            handle.Free();
                        }
                        RequestHandlers.Clear();
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.Log(LOG, TraceEventType.Error, "Error shutting down the .NET SDK.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns early when already connected, so calling it twice does not reconnect; the short
        /// retries is widened to Int32 for the native call.
        /// </summary>
        internal static void Connect(uint timeout, short retries)
        {
            if (Convert.ToBoolean(twApi_isConnected())) return;
            int result = twApi_Connect(timeout, retries);
            if (result != 0)
            {
                throw new TwApiException(result, "Error opening connecting to Platform.", LOG, "twApi_Connect returned {0}.", result );
            }
        }

        /// <summary>
        /// The reason string is passed to native code unchanged, and any nonzero code throws.
        /// </summary>
        internal static void Disconnect(string reason)
        {
            int result = twApi_Disconnect(reason);
            if (result != 0)
            {
                throw new TwApiException(result, "Error disconnecting from Platform.", LOG, "twApi_Disconnect returned {0}.", result );
            }
        }

        internal static void DisableEncryption()
        {
            twApi_DisableEncryption();
        }

        /// <summary>
        /// Polls the native connection state on each call; nothing is cached on the managed side.
        /// </summary>
        internal static bool IsConnected()
        {
            return Convert.ToBoolean(twApi_isConnected());
        }

        internal static bool IsConnectionInProgress()
        {
            return Convert.ToBoolean(twApi_ConnectionInProgress());
        }

        internal static void StopConnectionAttempt()
        {
            twApi_StopConnectionAttempt();
        }

        /// <summary>
        /// A non-null ProxyInfo sets host, port and optional credentials; null clears any proxy. In
        /// both branches a nonzero code throws a TwApiException.
        /// </summary>
        internal static void SetProxyInfo(ProxyInfo proxyInfo)
        {
            int result = 0;
            if (proxyInfo != null)
            {
                string user = null;
                string pass = null;
                var claims = proxyInfo.Claims;
                // User and password come from the PARAM_USERID and PARAM_PASSWORD claims; a
                // missing key leaves that value null, so a proxy with no claims is set without
                // credentials.
                if (claims != null && claims.hasClaims())
                {
                    var values = claims.getClaims();
                    if (values.ContainsKey(RESTAPIConstants.PARAM_USERID))
                    {
                        user = values[RESTAPIConstants.PARAM_USERID];
                    }
                    if (values.ContainsKey(RESTAPIConstants.PARAM_PASSWORD))
                    {
                        pass = values[RESTAPIConstants.PARAM_PASSWORD];
                    }
                }
                result = twApi_SetProxyInfo(proxyInfo.Host, proxyInfo.Port, user, pass);
                if (result != 0)
                {
                    throw new TwApiException(result, "Error setting proxy configuration.", LOG, "twApi_SetProxyInfo return {0}.", result );
                }
            }
            else
            {
                result = twApi_ClearProxyInfo();
                if (result != 0)
                {
                    throw new TwApiException(result, "Error clearing proxy configuration.", LOG, "twApi_ClearProxyInfo return {0}.", result );
                }
            }
        }

        /// <summary>
        /// Binds one thing without default services; every nonzero code throws here, including
        /// TW_WROTE_TO_OFFLINE_MSG_STORE, because ShouldThrow is not used.
        /// </summary>
        internal static void BindThing(string entityName, bool throwOnOfflineSave)
        {
            var bindResult = twApi_BindThingWithoutDefaultServices(entityName);
            if (bindResult != 0)
            {
                throw new TwApiException(bindResult, "Error binding VirtualThing.", LOG, "twApi_BindThing returned {0}. ThingName: {1}", bindResult, entityName );
            }
        }

        /// <summary>
        /// The list is copied to an array and its Count is passed as the size, so an empty list
        /// sends 0 entries; every nonzero code throws.
        /// </summary>
        internal static void BindThings(List<string> things, bool throwOnOfflineSave)
        {
            var bindResult = twWApi_BindThingsWithoutDefaultServices(things.ToArray(), things.Count);
            if (bindResult != 0)
            {
                throw new TwApiException(bindResult, "Error binding VirtualThings.", LOG, "twApi_BindThings returned {0}.", bindResult);
            }
        }

        /// <summary>
        /// Goes through ShouldThrow, so an offline-store result is tolerated when
        /// throwOnOfflineSave is false.
        /// </summary>
        internal static void UnbindThing(string entityName, bool throwOnOfflineSave)
        {
            var result = twApi_UnbindThing(entityName);
            if (ShouldThrow(result, throwOnOfflineSave))
            {
                throw new TwApiException(result, "Error unbinding VirtualThing.", LOG, "twApi_UnbindThing returned {0}. ThingName: {1}", result, entityName );
            }
        }

        /// <summary>
        /// Registers every property definition of the thing's shape with native code and ties them
        /// to the handler through a GCHandle pointer passed as userdata. A null thing returns
        /// without calling native code.
        /// </summary>
        internal static void RegisterProperties(VirtualThing thing, IRequestHandler client, bool throwOnOfflineSave)
        {
            if (thing == null)
            {
                return;
            }

            var definitions = thing.getThingShape().getPropertyDefinitions().Values;
            // Each definition becomes a marshalable struct: the change type goes across by its
            // name string, the base type by its integer code, and the threshold as a double.
            var properties = definitions.Select(
                    def => new twWPropertyRegInfo
                               {
                                   propertyName = def.getName(),
                                   propertyDescription = def.getDescription(),
                                   propertyPushType = def.getDataChangeType().name(),
                                   propertyPushThreshold = def.getDataChangeThreshold(),
                                   propertyType = def.getBaseType().code()
                               })
                .ToArray();

            LoggerFactory.Log(LOG, TraceEventType.Information, "Registering {0} Properties for ThingName: {1}", properties.Count(), thing.getBindingName());

            // Reuses the handler's existing GCHandle when one exists, so the pointer matches the
            // one given to RegisterServices for the same handler.
            var thingDataPtr = ConvertToIntPtr(client);
            var result = 0;
            // Freeing done in Dispose() of twWRegInfoList
            using (var reginfoProps = new twWRegInfoList(properties))
            {
                // A variable declared in a using statement is read-only and cannot be passed by
                // ref, so the struct is copied to a local first; both copies share the same
                // unmanaged list, which Dispose frees once.
                var propRegistrationList = reginfoProps;
                result = twWApi_RegisterProperties(QuararexEntityTypes.Things.code(), thing.getBindingName(), ref propRegistrationList, thingDataPtr);
            }

            // Unregistered properties with an offline-store result throw only when
            // throwOnOfflineSave is true.
            if (ShouldThrow(result, throwOnOfflineSave))
            {
                throw new TwApiException(result, "Error registering Properties for VirtualThing.", LOG, "twWApi_RegisterProperties returned {0}. ThingName: {1}", result, thing.getBindingName() );
            }
        }

        /// <summary>
        /// Registers every service of the thing's shape, with its input and output data shapes
        /// serialized to binary and copied into CoTaskMem buffers that are freed as soon as
        /// registration returns. A null thing returns without calling native code.
        /// </summary>
        internal static void RegisterServices(VirtualThing thing, IRequestHandler handler, bool throwOnOfflineSave)
        {
            if (thing == null)
            {
                return;
            }

            var definitions = thing.getThingShape().getServiceDefinitions().Values;

            var services = definitions.Select(
                def =>
                    {
                        var resultDef = def.getResultType();
                        // Zero pointers and zero lengths stand for a missing data shape, so a
                        // service with no input shape sends a null pointer and length 0.
                        var inputIntPtr = IntPtr.Zero;
                        var outputIntPtr = IntPtr.Zero;
                        var inputDataLength = 0;
                        var outputDataLength = 0;

                       
                        using (var stream = new MemoryStream())
                        {
                            byte[] rawData;
                            var inputDataShape = def.getInputDataShape();
                            if (inputDataShape != null)
                            {
                                // The serialized bytes are copied to unmanaged memory, for example
                                // a 40-byte shape gives a 40-byte CoTaskMem block and
                                // inputDataShapeLength 40.
                                DataShapeSerializer.toBinary(stream, inputDataShape);
                                rawData = stream.ToArray();
                                inputDataLength = rawData.Length;
                                inputIntPtr = Marshal.AllocCoTaskMem(inputDataLength);
                                Marshal.Copy(rawData, 0, inputIntPtr, inputDataLength);
                            }

                            // The stream is reused for the output shape; without this reset a
                            // 40-byte input followed by a 12-byte output would make ToArray return
                            // all 52 bytes for the output.
                            ClearStream(stream);

                            // When the result has no local data shape, the output pointer stays
                            // zero and only outputType describes the result.
                            var outputDataShape = resultDef.getLocalDataShape();
                            if (outputDataShape != null)
                            {
                                DataShapeSerializer.toBinary(stream, outputDataShape);
                                rawData = stream.ToArray();
                                outputDataLength = rawData.Length;
                                outputIntPtr = Marshal.AllocCoTaskMem(outputDataLength);
                                Marshal.Copy(rawData, 0, outputIntPtr, outputDataLength);
                            }
                        }

                        // The struct holds the raw CoTaskMem pointers; they are freed by the loop
                        // after registration, not by twWRegInfoList.Dispose.
                        return new twWServiceRegInfo
                            {
                                serviceName = def.getName(),
                                serviceDescription = def.getDescription(),
                                inputDataShapeBytesPtr = inputIntPtr,
                                inputDataShapeLength = inputDataLength,
                                outputType = resultDef.getBaseType().code(),
                                outputDataShapeBytesPtr = outputIntPtr,
                                outputDataShapeLength = outputDataLength
                            };
                    })
                .ToArray();
            LoggerFactory.Log(LOG, TraceEventType.Information, "Registering {0} Services for ThingName: {1}", services.Count(), thing.getBindingName());

            // The same handler object always maps to the same pointer, which the service callback
            // later unwraps.
            var thingDataPtr = ConvertToIntPtr(handler);
            var result = 0;
            using (var reginfoProps = new twWRegInfoList(services))
            {
                var serviceRegistrationList = reginfoProps;
                // Passing true asks native code to register the standard services along with
                // these.
                result = twWApi_RegisterServices(QuararexEntityTypes.Things.code(), thing.getBindingName(),
                                          ref serviceRegistrationList, thingDataPtr,
                                          Convert.ToByte(true));

                // Freeing done here before Dispose() of twWRegInfoList
                foreach (var service in services)
                {
                    // Marshal.DestroyStructure in Dispose frees only the string fields, so the raw
                    // IntPtr buffers for the data shapes are freed here before the list is
                    // disposed.
                    if (service.inputDataShapeBytesPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(service.inputDataShapeBytesPtr);
                    }
                    if (service.outputDataShapeBytesPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(service.outputDataShapeBytesPtr);
                    }
                }
            }

            if (ShouldThrow(result, throwOnOfflineSave))
            {
                throw new TwApiException(result, "Error registering Services for VirtualThing.", LOG, "twWApi_RegisterServices returned {0}. ThingName: {1}", result, thing.getBindingName() );
            }
        }

        /// <summary>
        /// Reads one property from native code into an IPrimitiveType. The result is decoded
        /// whenever native code returned a block, even if the return code is an error, and the
        /// exception is thrown only after decoding.
        /// </summary>
        internal static void ReadProperty(QuararexEntityTypes entityType, string entityName, string propertyName,
                                         out IPrimitiveType result, int timeout, bool forceConnect,
                                         bool throwOnOfflineSave)
        {
            var resultBlock = IntPtr.Zero;
            // result starts as null so callers see null when native code returns no block or an
            // error.
            result = null;

            var response = twWApi_ReadProperty(entityType.code(), entityName, propertyName,
                                                          ref resultBlock, timeout, Convert.ToByte(forceConnect));

            if (resultBlock != IntPtr.Zero)
            {
                // true makes the converter free both the byte buffer and the struct that native
                // code allocated, once the bytes are copied.
                using (var converter = new DataBlockToObjectConverter(resultBlock, true))
                {
                    // GetObject returns null unless the decoded value is an IPrimitiveType, so a
                    // block holding an InfoTable gives null here.
                    result = converter.GetObject<IPrimitiveType>();
                }
            }

            if (ShouldThrow(response, throwOnOfflineSave))
            {
                throw new TwApiException(response, "Error invoking ReadProperty for Entity.", LOG, "twWApi_ReadProperty returned {0}. EntityType: {1} EntityName: {2} PropertyName: {3}", response, entityType.name(), entityName, propertyName );
            }
        }

        /// <summary>
        /// Serializes the InfoTable into a CoTaskMem block, passes its pointer, and frees both
        /// allocations when the using block ends. A null InfoTable produces a default block with
        /// length 0 and no bytes.
        /// </summary>
        internal static void WriteProperty(QuararexEntityTypes entityType, string entityName, string propertyName,
                                          InfoTable parameters, int timeout, bool forceConnect,
                                          bool throwOnOfflineSave)
        {
            int response = 0;
            using (var converter = new DataBlockFromCopiedObjectConverter(parameters))
            {
                // DataBlockPtr is only valid inside this using block, since Dispose frees it.
                response = twWApi_WriteProperty(entityType.code(), entityName, propertyName,
                                                              converter.DataBlockPtr,
                                                              timeout, Convert.ToByte(forceConnect));
            }

            if (ShouldThrow(response, throwOnOfflineSave))
            {
                throw new TwApiException(response, "Error invoking WriteProperty for Entity.", LOG, "twWApi_WriteProperty returned {0}. EntityType: {1} EntityName: {2} PropertyName: {3}", response, entityType.name(), entityName, propertyName );
            }
        }

        /// <summary>
        /// Sends the parameters the same way as WriteProperty and decodes any returned block into
        /// an InfoTable before checking the code, so a partial result can reach the caller before
        /// the exception.
        /// </summary>
        internal static void InvokeService(QuararexEntityTypes entityType, string entityName, string service,
                                          InfoTable parameters, out InfoTable result, int timeout, bool forceConnect,
                                          bool throwOnOfflineSave)
        {
            var resultBlock = IntPtr.Zero;
            result = null;

            int response = 0;
            using (var converter = new DataBlockFromCopiedObjectConverter(parameters))
            {
                response = twWApi_InvokeService(entityType.code(), entityName, service,
                                                converter.DataBlockPtr, ref resultBlock,
                                                timeout, Convert.ToByte(forceConnect));
            }

            if (resultBlock != IntPtr.Zero)
            {
                using (var converter = new DataBlockToObjectConverter(resultBlock, true))
                {
                    // A returned block holding a primitive gives a null result here, because
                    // GetObject asks for an InfoTable.
                    result = converter.GetObject<InfoTable>();
                }
            }

            if (ShouldThrow(response, throwOnOfflineSave))
            {
                throw new TwApiException(response, "Error invoking Service for Entity.", LOG, "twWApi_InvokeService returned {0}. EntityType: {1} EntityName: {2} ServiceName: {3}", response, entityType.name(), entityName, service );
            }
        }

        /// <summary>
        /// Same parameter handling as WriteProperty; the event goes to native code and no result is
        /// read back.
        /// </summary>
        internal static void FireEvent(QuararexEntityTypes entityType, string entityName, string eventName,
                                      InfoTable parameters, int timeout, bool forceConnect, bool throwOnOfflineSave)
        {
            int response = 0;
            using (var converter = new DataBlockFromCopiedObjectConverter(parameters))
            {
                response = twWApi_FireEvent(entityType.code(), entityName, eventName,
                                                          converter.DataBlockPtr, timeout, Convert.ToByte(forceConnect));
            }

            if (ShouldThrow(response, throwOnOfflineSave))
            {
                throw new TwApiException(response, "Error invoking FireEvent for Entity.", LOG, "twWApi_FireEvent returned {0}. EntityType: {1} EntityName: {2} EventName: {3}", response, entityType.name(), entityName, eventName);
            }
        }

        // Gets the message for the given error code.
        internal static string MessageForErrorCode(int code)
        {
            // The native call writes a pointer to its own description string; it is copied with
            // PtrToStringAnsi and never freed here.
            var resultIntPtr = IntPtr.Zero;
            string message = null;
            twW_DescriptionForErrorCode(code, ref resultIntPtr);
            // A zero pointer leaves the message null, so unknown codes return null rather than an
            // empty string.
            if (resultIntPtr != IntPtr.Zero)
            {
                message = Marshal.PtrToStringAnsi(resultIntPtr);
            }
            return message;
        }

        #region GCHandle Helper functions

        /// <summary>
        /// Turns an object into the IntPtr form of a GCHandle for use as native userdata. Request
        /// handlers get one shared handle each, kept in RequestHandlers; any other object gets a
        /// new handle on every call, kept in Handles until Shutdown.
        /// </summary>
        private static IntPtr ConvertToIntPtr(object obj)
        {
            GCHandle dataHandle = new GCHandle();
            if (obj is IRequestHandler)
            {
                lock (_requestHandlerLock)
                {
                    // Lookup and insert happen under one lock, so two threads registering the same
                    // handler cannot both allocate a handle for it.
                    if (RequestHandlers.ContainsKey((IRequestHandler)obj))
                    {
                        dataHandle = RequestHandlers[(IRequestHandler)obj];
                    }
                    else
                    {
                        dataHandle = GCHandle.Alloc(obj);
                        RequestHandlers.Add((IRequestHandler)obj, dataHandle);
                    }
                }
            }
            else
            {
                dataHandle = GCHandle.Alloc(obj);
                lock (_handlesLock)
                {
                    Handles.Add(dataHandle);
                }
            }
            // The explicit conversion yields the handle's IntPtr, which ConvertToObject turns back
            // into a GCHandle.
            return (IntPtr)dataHandle;
        }

        /// <summary>
        /// Reverses ConvertToIntPtr: a zero pointer, or a target that is not a T, returns
        /// default(T). A non-handler object found in Handles has its handle freed after this
        /// unwrap, so it can be unwrapped once, while request handlers can be unwrapped any number
        /// of times.
        /// </summary>
        private static T ConvertToObject<T>(IntPtr ptrToUnwrap)
        {
            T converted = default(T);

            if (ptrToUnwrap == IntPtr.Zero)
            {
                return converted;
            }

            // The cast is GCHandle.FromIntPtr, so the pointer has to be one that ConvertToIntPtr
            // returned.
            GCHandle handle = (GCHandle)ptrToUnwrap;
            if (!(handle.Target is T))
            {
                return converted;
            }

            converted = (T) handle.Target;

            if (!(converted is IRequestHandler) && Handles.Contains(handle))
            {
                lock (_handlesLock)
                {
                    handle.Free();
                }
            }

            return converted;
        }

        #endregion

        /// <summary>
        /// Passed to native code by reference, so the field order length, listPtr, isServiceList is
        /// the layout native code reads. isServiceList records which element type the list holds so
        /// Dispose can destroy the right structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct twWRegInfoList : IDisposable
        {
            public Int32 length;
            public IntPtr listPtr;
            private Byte isServiceList;

            public twWRegInfoList(twWPropertyRegInfo[] props)
            {
                this.length = 0;
                this.listPtr = IntPtr.Zero;
                this.isServiceList = 0;
                this.Init(props);
            }

            public twWRegInfoList(twWServiceRegInfo[] props)
            {
                this.length = 0;
                this.listPtr = IntPtr.Zero;
                this.isServiceList = 1;
                this.Init(props);
            }

            /// <summary>
            /// A null or empty array leaves length 0 and listPtr zero. Otherwise the structs are
            /// written back to back into one block: three entries of size s take 3s bytes at
            /// offsets 0, s and 2s.
            /// </summary>
            private void Init<T>(T[] list)
            {
                if (list == null || list.Length == 0)
                {
                    return;
                }

                this.length = list.Length;
                var structureSize = Marshal.SizeOf(list[0]);
                var arrayUnmanagedIntPtr = this.listPtr = Marshal.AllocCoTaskMem(structureSize * this.length);
                foreach (var item in list)
                {
                    // false because the memory is freshly allocated and holds no old structure to
                    // free; marshaling allocates unmanaged copies of each string field.
                    Marshal.StructureToPtr(item, arrayUnmanagedIntPtr, false);
                    arrayUnmanagedIntPtr = new IntPtr((long)arrayUnmanagedIntPtr + structureSize);
                }
            }

            /// <summary>
            /// DestroyStructure frees the unmanaged strings inside each element, then the block
            /// itself is freed; FreeCoTaskMem does nothing for a zero pointer, so an empty list
            /// disposes cleanly.
            /// </summary>
            public void Dispose()
            {
                var itemType = this.isServiceList != 0 ? typeof(twWServiceRegInfo) : typeof(twWPropertyRegInfo);
                for (var i = 0; i < this.length; i++)
                {
                    Marshal.DestroyStructure(new IntPtr((long)this.listPtr + i * Marshal.SizeOf(itemType)), itemType);
                }
                Marshal.FreeCoTaskMem(this.listPtr);
            }
        }

        #region Delegates

        /// <summary>
        /// All callback delegates use the Cdecl convention and ANSI strings, the same as the
        /// imports that receive them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate void TwAuthDelegate([MarshalAs(UnmanagedType.LPStr)] string credentialType,
                                             [MarshalAs(UnmanagedType.LPStr)] string credentialValue, IntPtr userdata);

        /// <summary>
        /// isBound is a single char that OnBound compares with '\0'; the data pointer is not used.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate void TwBindDelegate([MarshalAs(UnmanagedType.LPStr)] string entityName, char isBound, IntPtr data);

#pragma warning disable 618
        /// <summary>
        /// The socket pointer, data and length are not read by OnConnected or OnClosed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate Int32 TwEventDelegate(IntPtr ws, [MarshalAs(UnmanagedType.LPStr)] string data, UIntPtr length);
#pragma warning restore 618

        /// <summary>
        /// level arrives as the integer value of TwApiLogLevel and is mapped back with
        /// ConvertTwApiLogLevelToTraceEventType.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate void TwLogMessageDelegate(TwApiLogLevel level, [MarshalAs(UnmanagedType.LPStr)] string timestamp,
                                                   [MarshalAs(UnmanagedType.LPStr)] string message);

        /// <summary>
        /// Internal so tunnel code can build the callback passed to twWTunnelManager_Create; times
        /// and byte counts arrive as 64-bit unsigned values.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal delegate void TwTunnelDelegate(Byte started, [MarshalAs(UnmanagedType.LPStr)] string tid,
                                              [MarshalAs(UnmanagedType.LPStr)] string thingName, [MarshalAs(UnmanagedType.LPStr)] string peerName,
                                              [MarshalAs(UnmanagedType.LPStr)] string host, Int16 port,
                                              UInt64 startTime, UInt64 endTime, UInt64 bytesSent, UInt64 bytesRcvd,
                                              [MarshalAs(UnmanagedType.LPStr)] string type, [MarshalAs(UnmanagedType.LPStr)] string msg,
                                              IntPtr userdata);

        /// <summary>
        /// Internal so file-transfer code can build the callback passed to twWFileManager_Create;
        /// fileRcvd and isComplete are bytes and size is a double.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal delegate void TwWFileTransferDelegate(Byte fileRcvd, [MarshalAs(UnmanagedType.LPStr)] string sourceRepository,
                                                       [MarshalAs(UnmanagedType.LPStr)] string sourcePath,
                                                       [MarshalAs(UnmanagedType.LPStr)] string sourceFile,
                                                       [MarshalAs(UnmanagedType.LPStr)] string sourceChecksum,
                                                       [MarshalAs(UnmanagedType.LPStr)] string targetRepository,
                                                       [MarshalAs(UnmanagedType.LPStr)] string targetPath,
                                                       [MarshalAs(UnmanagedType.LPStr)] string targetFile,
                                                       [MarshalAs(UnmanagedType.LPStr)] string targetChecksum, UInt64 startTime,
                                                       UInt64 endTime, Int32 duration, [MarshalAs(UnmanagedType.LPStr)] string state,
                                                       Byte isComplete, Double size,
                                                       [MarshalAs(UnmanagedType.LPStr)] string transferId,
                                                       [MarshalAs(UnmanagedType.LPStr)] string user,
                                                       [MarshalAs(UnmanagedType.LPStr)] string message, IntPtr userdata);

        /// <summary>
        /// dataBlock is an out slot: the read callback sets it to zero first and then to a new
        /// CoTaskMem block when the handler returns data.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate Int32 TwWPropertyReadRequestDelegate([MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                              [MarshalAs(UnmanagedType.LPStr)] string propertyName,
                                                              ref IntPtr dataBlock, IntPtr userdata);

        /// <summary>
        /// dataBlock is an input owned by native code, decoded without being freed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate Int32 TwWPropertyWriteRequestDelegate([MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                               [MarshalAs(UnmanagedType.LPStr)] string propertyName,
                                                               IntPtr dataBlock, IntPtr userdata);

        /// <summary>
        /// paramsBlock is input and contentBlock is the out slot for the result block.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private delegate Int32 TwWServiceRequestDelegate([MarshalAs(UnmanagedType.LPStr)] string entityName,
                                                         [MarshalAs(UnmanagedType.LPStr)] string serviceName,
                                                         IntPtr paramsBlock, ref IntPtr contentBlock, IntPtr userdata);

        #endregion

        /// <summary>
        /// Structure for communicating many primitive or datatable values.  Allows
        /// for streams and properties to receive many datums with one api call.
        /// If the datum is primitive in origin then twIsPrimitive is set and the
        /// dataBlock portion is ignored.  In all other cases the dataBlock field
        /// is used as a pointer to a binary encoding of the structure.
        /// </summary>
        private struct twWDataBlock
        {
            /// <summary>
            /// C# structs are laid out sequentially by default, so this field order is the order
            /// Marshal.SizeOf and StructureToPtr use.
            /// </summary>
            public readonly byte IsPrimitive;
            /// <summary>
            /// -1 marks a block built from a null or empty value; the default struct has 0 instead.
            /// </summary>
            public readonly Int32 Length;
            public readonly IntPtr BytesPtr;

            /// <summary>
            /// Wraps a buffer someone else owns; used by the pinned converter, whose pointer is
            /// into a pinned managed array.
            /// </summary>
            public twWDataBlock(byte isPrimitive, IntPtr bytesPtr, Int32 length)
            {
                IsPrimitive = isPrimitive;
                BytesPtr = bytesPtr;
                Length = length;
            }

            /// <summary>
            /// Serializes the InfoTable into a new CoTaskMem buffer; a null table or an empty
            /// serialization leaves IsPrimitive 0, Length -1 and BytesPtr zero. A 120-byte
            /// serialization gives Length 120 and a 120-byte buffer the caller must free.
            /// </summary>
            public twWDataBlock(InfoTable it)
            {
                this.IsPrimitive = 0;
                this.Length = -1;
                this.BytesPtr = IntPtr.Zero;

                if (it == null)
                {
                    return;
                }

                byte[] buf;
                using (var stream = new MemoryStream())
                {
                    InfoTable.toBinary(stream, it);
                    buf = stream.ToArray();
                }

                if (buf.Length <= 0)
                {
                    return;
                }

                this.Length = buf.Length;
                this.BytesPtr = Marshal.AllocCoTaskMem(this.Length);
                Marshal.Copy(buf, 0, this.BytesPtr, this.Length);
            }

            /// <summary>
            /// IsPrimitive becomes 1 only when bytes were written, so a null primitive produces the
            /// same block as a null InfoTable.
            /// </summary>
            public twWDataBlock(IPrimitiveType primitive)
            {
                this.IsPrimitive = 0;
                this.Length = -1;
                this.BytesPtr = IntPtr.Zero;

                if (primitive == null)
                {
                    return;
                }

                byte[] buf;
                using (var stream = new MemoryStream())
                {
                    BaseTypes.WritePrimitiveToStream(stream, primitive);
                    buf = stream.ToArray();
                }

                if (buf.Length <= 0)
                {
                    return;
                }

                IsPrimitive = 1;
                this.Length = buf.Length;
                this.BytesPtr = Marshal.AllocCoTaskMem(this.Length);
                Marshal.Copy(buf, 0, this.BytesPtr, this.Length);
            }
        }

        /// <summary>
        /// Used to simplify allocation and deallocation of unmanaged memory in a twWDataBlock
        /// that will pass a primitive or InfoTable value from Managed code to Native code.
        /// When an object is transfered in this fashion, if the Native code does not explicitly
        /// free the memory allocated for the object, the CLR code must free it.  Therefore,
        /// when this type is used, the IDisposable interface and reset methods must be used
        /// when the lifetime of the block should be destroyed.
        /// </summary>
        private class DataBlockFromPinnedObjectConverter : IDisposable
        {
            private bool _isDisposed;
            private readonly bool _isPrimitive;
            private object _objectToTransfer;
            private GCHandle _pinnedArray;
            private twWDataBlock? _dataBlock;


            /// <summary>
            /// Serializes once on first read and pins the managed byte array instead of copying it
            /// to unmanaged memory, so the pointer stays valid only until Dispose releases the pin.
            /// With nothing to send it returns the default struct, whose Length is 0.
            /// </summary>
            public twWDataBlock DataBlock
            {
                get
                {
                    if (!_dataBlock.HasValue && _objectToTransfer != null)
                    {
                        byte[] buf;
                        using (var stream = new MemoryStream())
                        {
                            if (_isPrimitive)
                            {
                                BaseTypes.WritePrimitiveToStream(stream, (IPrimitiveType)_objectToTransfer);
                            }
                            else
                            {
                                InfoTable.toBinary(stream, (InfoTable)_objectToTransfer);
                            }
                            buf = stream.ToArray();
                        }

                        if (buf.Length > 0)
                        {
                            _pinnedArray = GCHandle.Alloc(buf, GCHandleType.Pinned);
                            var pinnedArrayPtr = _pinnedArray.AddrOfPinnedObject();
                            _dataBlock = new twWDataBlock(Convert.ToByte(_isPrimitive), pinnedArrayPtr, buf.Length);
                        }
                    }
                    return _dataBlock ?? new twWDataBlock();
                }
            }

            /// <summary>
            /// The private parameterless constructor forces callers to pick the primitive or
            /// InfoTable form.
            /// </summary>
            private DataBlockFromPinnedObjectConverter()
            {

            }

            public DataBlockFromPinnedObjectConverter(IPrimitiveType primitive)
            {
                _objectToTransfer = primitive;
                _isPrimitive = true;
            }

            public DataBlockFromPinnedObjectConverter(InfoTable infoTable)
            {
                _objectToTransfer = infoTable;
                _isPrimitive = false;
            }

            /// <summary>
            /// Safe to call more than once; after disposal the block is cleared and DataBlock
            /// returns the default struct, since the object reference is gone.
            /// </summary>
            public void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                _objectToTransfer = null;

                if (_pinnedArray.IsAllocated)
                {
                    _pinnedArray.Free();
                }

                _dataBlock = null;

                _isDisposed = true;
            }
        }

        /// <summary>
        /// Used to simplify allocation and deallocation of unmanaged memory in a twWDataBlock
        /// that will pass a primitive or InfoTable value from Managed code to Native code.
        /// When an object is transfered in this fashion, the Native code must free the 
        /// memory allocated for the object, and the CLR will make copies of the memory
        /// in an automated process.  Therefore the IDisposable interface and reset
        /// methods may be used to destroy the contained memory block, or the automatic
        /// destruction that can occur within an entity event handler function may be
        /// used.
        /// </summary>
        private class DataBlockFromCopiedObjectConverter : IDisposable
        {
            private bool _isDisposed;
            private readonly bool _isPrimitive;
            private object _objectToTransfer;
            private twWDataBlock? _dataBlock;
            private IntPtr? _dataBlockPtr;

            /// <summary>
            /// Built once through the twWDataBlock constructors, so the bytes live in CoTaskMem; a
            /// null object yields the default struct with Length 0 and a zero pointer.
            /// </summary>
            public twWDataBlock DataBlock
            {
                get
                {
                    if (!_dataBlock.HasValue && _objectToTransfer != null)
                    {
                        _dataBlock = _isPrimitive ? new twWDataBlock((IPrimitiveType)_objectToTransfer) : new twWDataBlock((InfoTable)_objectToTransfer);
                    }
                    return _dataBlock.GetValueOrDefault();
                }
            }

            /// <summary>
            /// Allocates a second CoTaskMem block that holds the struct itself, which is the
            /// pointer the native write, invoke and fire calls receive. It is created once and
            /// reused on later reads.
            /// </summary>
            public IntPtr DataBlockPtr
            {
                get
                {
                    if (!_dataBlockPtr.HasValue)
                    {
                        _dataBlockPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(DataBlock));
                        Marshal.StructureToPtr(DataBlock, _dataBlockPtr.Value, false);
                    }
                    return _dataBlockPtr.GetValueOrDefault(IntPtr.Zero);
                }
            }

            private DataBlockFromCopiedObjectConverter()
            {

            }

            public DataBlockFromCopiedObjectConverter(IPrimitiveType primitive)
            {
                _objectToTransfer = primitive;
                _isPrimitive = true;
            }

            public DataBlockFromCopiedObjectConverter(InfoTable infoTable)
            {
                _objectToTransfer = infoTable;
                _isPrimitive = false;
            }

            /// <summary>
            /// Frees the byte buffer and then the struct block; the flag makes a second call do
            /// nothing. The struct holds no strings, so no DestroyStructure is needed.
            /// </summary>
            public void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                _objectToTransfer = null;

                if (_dataBlock != null)
                {
                    var bytesPtr = _dataBlock.Value.BytesPtr;
                    if (bytesPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(bytesPtr);
                    }
                }

                if (_dataBlockPtr != null)
                {
                    var dataBlockPtr = _dataBlockPtr.Value;
                    if (dataBlockPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(dataBlockPtr);
                    }
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        /// Gets a CLR object from an unmanaged twWDataBlock, copying the data. 
        /// After copying the data from the native pointer, if requested, will
        /// free up the memory used by the native struct reference.
        /// </summary>
        private class DataBlockToObjectConverter : IDisposable
        {
            private bool _isDisposed;
            private object _object;

            // Indicates whether the copied object is an IPrimitiveType.  The
            // GetObject<T> method may be used if IsPrimitive is false.
            public bool IsPrimitive { get; private set; }

            private DataBlockToObjectConverter()
            {

            }

            /// <summary>
            /// Reads the native struct, copies Length bytes out, optionally frees both native
            /// allocations, then decodes: InfoTable.fromBinary when IsPrimitive is 0, otherwise
            /// ReadPrimitiveFromStream. A zero pointer leaves no object and IsPrimitive false.
            /// </summary>
            public DataBlockToObjectConverter(IntPtr unmanagedDataBlockPtr, bool shouldFreeBlockPrt)
            {
                if (unmanagedDataBlockPtr == IntPtr.Zero)
                {
                    return;
                }

                var dataBlock = (twWDataBlock)Marshal.PtrToStructure(unmanagedDataBlockPtr, typeof(twWDataBlock));
                var bytes = new byte[dataBlock.Length];
                Marshal.Copy(dataBlock.BytesPtr, bytes, 0, dataBlock.Length);

                IsPrimitive = Convert.ToBoolean(dataBlock.IsPrimitive);

                // Freeing before decoding is possible because the bytes are already in the managed
                // array; callers pass false for blocks that native code still owns.
                if (shouldFreeBlockPrt)
                {
                    Marshal.FreeCoTaskMem(dataBlock.BytesPtr);
                    Marshal.FreeCoTaskMem(unmanagedDataBlockPtr);
                }

                using (var stream = new MemoryStream(bytes))
                {
                    _object = !IsPrimitive ? InfoTable.fromBinary(stream) : BaseTypes.ReadPrimitiveFromStream(stream);
                }
            }

            /// <summary>
            /// Retrieves a copy of the copmposite .NET representation of the collected values.
            /// </summary>
            /// <typeparam name="T"></typeparam>
            /// <returns></returns>
            public T GetObject<T>()
            {
                // Returns the decoded object only when it is a T; asking for an InfoTable when a
                // primitive was decoded returns null.
                var result = default(T);

                if (_object is T)
                {
                    result = (T) _object;
                }

                return result;
            }

            /// <summary>
            /// Drops the decoded object and resets IsPrimitive; repeated calls return at once.
            /// </summary>
            public void Dispose()
            {
                if (_isDisposed)
                {
                    return;
                }

                _object = null;
                IsPrimitive = false;
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Marshaled into twWRegInfoList by StructureToPtr, so field order is what native code
        /// reads; the LPStr fields get unmanaged copies that DestroyStructure later frees.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct twWPropertyRegInfo
        {
            [MarshalAs(UnmanagedType.LPStr)] public string propertyName;
            public Int32 propertyType;
            [MarshalAs(UnmanagedType.LPStr)] public string propertyDescription;
            [MarshalAs(UnmanagedType.LPStr)] public string propertyPushType;
            public Double propertyPushThreshold;
        }

        /// <summary>
        /// DestroyStructure frees the two string fields but not the IntPtr data-shape buffers,
        /// which is why RegisterServices frees those itself.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct twWServiceRegInfo
        {
            [MarshalAs(UnmanagedType.LPStr)] public string serviceName;
            [MarshalAs(UnmanagedType.LPStr)] public string serviceDescription;
            public IntPtr inputDataShapeBytesPtr;
            public Int32 inputDataShapeLength;
            public Int32 outputType;
            public IntPtr outputDataShapeBytesPtr;
            public Int32 outputDataShapeLength;
        }

        #region C-SDK Log level to .NET Log-level mapping

        /// <summary>
        /// Reads the managed trace switch and hands the mapped level, verbose flag and OnLog sink
        /// to native code; a nonzero result throws, which stops Initialize before twApi_Initialize.
        /// </summary>
        private static void ConfigureTwApiLogger()
        {
            bool isVerbose;
            var level = ConvertLogSourceLevelToTwApiLogLevel(LOG.Switch.Level, out isVerbose);
            var result = twW_SetLoggerProperties(level, Convert.ToByte(isVerbose), OnLog);
            if (result != 0)
            {
                throw new TwApiException(result, "Error configuring API logger properties.", LOG, "twW_SetLoggerProperties returned {0}.", result);
            }
        }

        /// <summary>
        /// All and Verbose map to TW_TRACE with verbose on; Information, Warning and Error map to
        /// their native peers with verbose off. Every other level, such as Off or Critical, falls
        /// through to TW_FORCE, so Warning gives TW_WARN and false, while Critical gives TW_FORCE
        /// and false.
        /// </summary>
        private static TwApiLogLevel ConvertLogSourceLevelToTwApiLogLevel(SourceLevels logLevel,
                                                                          out bool isVerboseSetting)
        {
            var level = TwApiLogLevel.TW_FORCE;
            isVerboseSetting = false;
            switch (logLevel)
            {
                case SourceLevels.All:
                case SourceLevels.Verbose:
                    level = TwApiLogLevel.TW_TRACE;
                    isVerboseSetting = true;
                    break;
                case SourceLevels.Information:
                    level = TwApiLogLevel.TW_INFO;
                    break;
                case SourceLevels.Warning:
                    level = TwApiLogLevel.TW_WARN;
                    break;
                case SourceLevels.Error:
                    level = TwApiLogLevel.TW_ERROR;
                    break;
            }

            return level;
        }

        /// <summary>
        /// TW_TRACE and TW_DEBUG become Verbose and TW_FORCE and TW_AUDIT become Critical; a value
        /// outside the enum keeps the Verbose default.
        /// </summary>
        private static TraceEventType ConvertTwApiLogLevelToTraceEventType(TwApiLogLevel logLevel)
        {
            var eventType = TraceEventType.Verbose;
            switch (logLevel)
            {
                case TwApiLogLevel.TW_TRACE:
                case TwApiLogLevel.TW_DEBUG:
                    eventType = TraceEventType.Verbose;
                    break;
                case TwApiLogLevel.TW_INFO:
                    eventType = TraceEventType.Information;
                    break;
                case TwApiLogLevel.TW_WARN:
                    eventType = TraceEventType.Warning;
                    break;
                case TwApiLogLevel.TW_ERROR:
                    eventType = TraceEventType.Error;
                    break;
                case TwApiLogLevel.TW_FORCE:
                case TwApiLogLevel.TW_AUDIT:
                    eventType = TraceEventType.Critical;
                    break;
            }

            return eventType;
        }

        #endregion

        private static void ClearStream(MemoryStream source)
        {
            // GetBuffer returns the whole internal buffer including unused capacity, and all of it
            // is zeroed before position and length are reset so the next write starts at offset 0.
            var buff = source.GetBuffer();
            Array.Clear(buff, 0, buff.Length);
            source.Position = 0L;
            source.SetLength(0L);
        }

        #region Error-Handling Utility Methods

        // Gives us the ability to ignore the error saying that our data was written
        // to the local offline-message store when we attempt to write a value and
        // the Platform is not connected.

        // Used to centralize logic to throw exceptions or ignore error codes

        private static bool ShouldThrow(int code, bool throwOnOfflineSave)
        {
            // Worked cases: 0 gives false; TW_WROTE_TO_OFFLINE_MSG_STORE gives false when
            // throwOnOfflineSave is false and true when it is true; every other nonzero code gives
            // true.
            var result = false;
            if (code != 0)
            {
                result = code != TW_WROTE_TO_OFFLINE_MSG_STORE || throwOnOfflineSave; 
            }

            return result;
        }

        /// <summary>
        /// Handles a native property-read request: unwraps the handler from userdata, asks it for
        /// an InfoTable, and hands a newly allocated CoTaskMem struct and byte buffer back through
        /// dataBlock. Nothing here frees those allocations, so they are left to the native caller.
        /// </summary>
        private static int TwWPropertyReadRequestCallback(string entityName, string propertyName, ref IntPtr dataBlock, IntPtr userdata)
        {
            var result = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            // dataBlock is zeroed first so native code sees no block whenever the handler is
            // missing, returns no data, or throws.
            dataBlock = IntPtr.Zero;

            try
            {
                var handler = ConvertToObject<IRequestHandler>(userdata);
                if (handler != null)
                {
                    // standardize null and empty value properties
                    string tempProperty = propertyName;
                    // The handler never receives a null or empty property name; both become "*".
                    if (string.IsNullOrEmpty(tempProperty))
                    {
                        tempProperty = "*";
                    }

                    InfoTable resultData;
                    result = handler.handlePropertyRead(entityName, tempProperty, out resultData);

                    if (resultData != null)
                    {
                        // The struct constructor copies the serialized bytes into CoTaskMem, and
                        // the struct is then copied into a second CoTaskMem block whose address is
                        // returned.
                        var block = new twWDataBlock(resultData);
                        dataBlock = Marshal.AllocCoTaskMem(Marshal.SizeOf(block));
                        Marshal.StructureToPtr(block, dataBlock, false);
                    }
                }
                else
                {
                    LoggerFactory.Log(LOG, TraceEventType.Error, "OnPropertyRead: Error could not retrieve IRequestHandler from object (userdata). EntityName: {0} PropertyName: {1}", entityName, propertyName);
                }
            }
            catch (Exception ex)
            {
                // This is a function that's called within the scope of a function in the unmanaged code.
                // If this code throws an exception, there's nothing we can do to catch it.  The exception will keep unwinding possibly breaking both .net and tw-sdk.
                LoggerFactory.Log(LOG, TraceEventType.Error, "OnPropertyRead: Exception while processing Property Read APIRequest. {0}  EntityName: {1} PropertyName: {2} {3}", ex.Message, entityName, propertyName, ex);
                result = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            }

            return result.binaryCode();
        }

        /// <summary>
        /// Handles a native service call: unwraps the handler, decodes the parameter block without
        /// freeing it, runs the service, and returns any result as a new CoTaskMem block through
        /// dataBlock, with the status code as the return value.
        /// </summary>
        private static int TwWServiceRequestCallback(string entityName, string serviceName, IntPtr paramsBlock, ref IntPtr dataBlock, IntPtr userdata)
        {
            var result = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            // Zeroed before anything can fail, so an error leaves native code with no result
            // block.
            dataBlock = IntPtr.Zero;
            try
            {
                var handler = ConvertToObject<IRequestHandler>(userdata);
                if (handler != null)
                {
                    using (var converter = new DataBlockToObjectConverter(paramsBlock, false))
                    {
                        var data = converter.GetObject<InfoTable>();
                        // Null parameters are only logged; the handler still runs and receives
                        // null.
                        if (data == null)
                        {
                            LoggerFactory.Log(LOG, TraceEventType.Information, "OnServiceRequest: The dataBlock contained a null InfoTable value for the Service parameters. EntityName: {0} ServiceName: {1}", entityName, serviceName);
                        }

                        InfoTable resultData;
                        result = handler.handleServiceRequest(entityName, serviceName, data, out resultData);

                        if (resultData != null)
                        {
                            // Allocated as in the read callback, a struct block pointing at a byte
                            // buffer, neither of which is freed here.
                            var valueToPass = new twWDataBlock(resultData);
                            dataBlock = Marshal.AllocCoTaskMem(Marshal.SizeOf(valueToPass));
                            Marshal.StructureToPtr(valueToPass, dataBlock, false);
                        }
                    }
                }
                else
                {
                    LoggerFactory.Log(LOG, TraceEventType.Error, "OnServiceRequest: Error could not retrieve IRequestHandler from object (userdata). EntityName: {0} ServiceName: {1}", entityName, serviceName);
                }
            }
            catch (Exception ex)
            {
                LoggerFactory.Log(LOG, TraceEventType.Error, "OnServiceRequest: Exception while processing Service Invocation APIRequest. {0} EntityName: {1} ServiceName: {2} {3}", ex.Message, entityName, serviceName, ex);
                result = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            }

            return result.binaryCode();
        }

        #endregion

        /// <summary>
        /// Builds the same registration struct that RegisterProperties builds inline, from one
        /// property definition.
        /// </summary>
        private static twWPropertyRegInfo ToTwRegInfo(PropertyDefinition def)
        {
            return new twWPropertyRegInfo
                {
                    propertyName = def.getName(),
                    propertyDescription = def.getDescription(),
                    propertyPushType = def.getDataChangeType().name(),
                    propertyPushThreshold = def.getDataChangeThreshold(),
                    propertyType = def.getBaseType().code()
                };
        }

        /// <summary>
        /// Builds one service registration struct with its data shapes copied into CoTaskMem, using
        /// the same steps as the inline code in RegisterServices; whoever receives it must free
        /// both data-shape pointers with FreeCoTaskMem, as that method's loop does.
        /// </summary>
        private static twWServiceRegInfo ToTwRegInfo(ServiceDefinition def)
        {
            var resultDef = def.getResultType();
            var inputIntPtr = IntPtr.Zero;
            var outputIntPtr = IntPtr.Zero;
            var inputDataLength = 0;
            var outputDataLength = 0;

            using (var stream = new MemoryStream())
            {
                byte[] rawData;
                var inputDataShape = def.getInputDataShape();
                if (inputDataShape != null)
                {
                    DataShapeSerializer.toBinary(stream, inputDataShape);
                    rawData = stream.ToArray();
                    inputDataLength = rawData.Length;
                    inputIntPtr = Marshal.AllocCoTaskMem(inputDataLength);
                    Marshal.Copy(rawData, 0, inputIntPtr, inputDataLength);
                }

                ClearStream(stream);

                var outputDataShape = resultDef.getLocalDataShape();
                if(outputDataShape != null)
                {
                    DataShapeSerializer.toBinary(stream, outputDataShape);
                    rawData = stream.ToArray();
                    outputDataLength = rawData.Length;
                    outputIntPtr = Marshal.AllocCoTaskMem(outputDataLength);
                    Marshal.Copy(rawData, 0, outputIntPtr, outputDataLength);
                }
            }

            return new twWServiceRegInfo
                {
                    serviceName = def.getName(),
                    serviceDescription = def.getDescription(),
                    inputDataShapeBytesPtr = inputIntPtr,
                    inputDataShapeLength = inputDataLength,
                    outputType = resultDef.getBaseType().code(),
                    outputDataShapeBytesPtr = outputIntPtr,
                    outputDataShapeLength = outputDataLength
                };
        }

    }
}
