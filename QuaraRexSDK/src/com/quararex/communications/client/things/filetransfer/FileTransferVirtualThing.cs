using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.common.logging;
using com.quararex.communications.common;
using com.quararex.metadata.annotations;
using com.quararex.types;
using com.quararex.types.collections;

namespace com.quararex.communications.client.things.filetransfer
{
	/// <summary>This class is used to send and receive large files. The input file can be of any type.<br/>
	/// Developers are required to instantiate one FileTransferVirtualThing instance for each virtual thing in the ConnectedThingClient instance before making calls to ConnectedThingClient.start().
	/// </summary> 
	public class FileTransferVirtualThing : VirtualThing
	{
		#region Properties and Fields

		// A shared FileTransferInfo between all file transfer virtual things
		private static FileTransferInfo _fileTransferConfigInfo;

		/// <summary>Used to note if the FileTransferManager is initialized properly</summary>
		protected static bool IsInitialized;

		// Every file transfer virtual thing listens to the global event stream, which means the global event stream doesn't need to consider the "instance" portion of this class
		// and can just throw every event into every virtual thing. This global event stream will make sure the name matches our name, but then it will promote the event to instances for
		// only the ones interested.
		private static event EventHandler<FileTransferEventArgs> _fileTransferStateChangedStatic;
		private static event EventHandler<FileTransferEventArgs> FileTransferStateChangedStatic
		{
			add { _fileTransferStateChangedStatic += value; }
			remove { _fileTransferStateChangedStatic -= value; }
		}

		/// <summary>
		/// Call back for when the global stream has an event and its promoting it to the instance.
		/// </summary>
		private void OnFileTransferStateChangedStatic(object sender, FileTransferEventArgs args)
		{
			// An event is passed on when this thing is either the source or the target repository.
			// So a transfer between two things in this process reaches both.
			if (args.SourceRepository != getBindingName() && args.TargetRepository != getBindingName())
			{
				// This event isn't relevant to us
				return;
			}

			// Basically re-emit the event
			_fileTransferStateChangedInstance?.Invoke(this, args);
		}

		private event EventHandler<FileTransferEventArgs> _fileTransferStateChangedInstance;
		/// <summary>Event that can be subscribed to, to get file transfer status information.</summary>
		public event EventHandler<FileTransferEventArgs> FileTransferStateChanged
		{
			add { _fileTransferStateChangedInstance += value; }
			remove { _fileTransferStateChangedInstance -= value; }
		}

		/// <summary>
		/// Maps virtual directory name to real path. It is guarded by _vDirsLock wherever the shown
		/// code locks.
		/// </summary>
		private readonly Dictionary<string, string> _vDirs = new Dictionary<string, string>();
		private readonly object _vDirsLock = new object();

		#endregion 

		/// <summary>
		/// Initializes a new instance of the FileTransferVirtualThing class with the specified name and description.
		/// </summary>
		/// <param name="name">The name of the Thing</param>
		/// <param name="description">The description of the Thing</param>
		/// <param name="client">The client the virtual thing is bound to</param>
		/// <param name="virtualDirectories">The dictionary of virtual directories to add. The name of a virtual directory will be the key, and its path will be the value. The path
		/// is relative to the client's working directory</param>
		/// <exception cref="ArgumentException">Thrown if name or client are null</exception>
		public FileTransferVirtualThing(string name, string description, ConnectedThingClient client, Dictionary<string, string> virtualDirectories) 
			: base(name, description, client)
		{
			// These checks run only after the base constructor has already been given the same
			// arguments.
			if (name == null)
			{
				throw new ArgumentException("name cannot be null.", nameof(name));
			}

			if (client == null)
			{
				throw new ArgumentException("client cannot be null.", nameof(client));
			}

			// The manager must be initialized before the directories are added, because
			// AddVirtualDirectory throws when IsInitialized is false.
			InitializeFileTransferManager(client.getClientConfigurator().FileTransferInfo);
			if (virtualDirectories != null)
			{
				foreach (var kvPair in virtualDirectories)
				{
					AddVirtualDirectory(kvPair.Key, kvPair.Value);
				}
			}
			// Every instance joins the shared static event and filters by its own binding name in
			// OnFileTransferStateChangedStatic.
			FileTransferStateChangedStatic += OnFileTransferStateChangedStatic;

			// This logs after initialization because ToString reads the staging path from
			// _fileTransferConfigInfo, which is null until the first successful initialization.
			LoggerFactory.Log(LOG, TraceEventType.Information, "Creating new " + ToString());
			initializeFromAnnotations();
		}

		/// <summary>
		/// Initializes a new instance of the FileTransferVirtualThing class with the specified name and description.
		/// </summary>
		/// <param name="name">The name of the Thing</param>
		/// <param name="description">The description of the Thing</param>
		/// <param name="identifier">The identifier of the Thing</param>
		/// <param name="client">The client the virtual thing is bound to</param>
		/// <param name="virtualDirectories">The dictionary of virtual directories to add. The name of a virtual directory will be the key, and its path will be the value. The path
		/// is relative to the client's working directory</param>
		/// <exception cref="ArgumentException">Thrown if name, identifier, or client are null</exception>
		public FileTransferVirtualThing(string name, string description, string identifier, ConnectedThingClient client, Dictionary<string, string> virtualDirectories)
			: base(name, description, identifier, client)
		{
			if (name == null)
			{
				throw new ArgumentException("name cannot be null.", nameof(name));
			}

			if (client == null)
			{
				throw new ArgumentException("client cannot be null.", nameof(client));
			}

			if (identifier == null)
			{
				throw new ArgumentException("identifier cannot be null.", nameof(identifier));
			}

			setIdentifier(identifier);

			InitializeFileTransferManager(client.getClientConfigurator().FileTransferInfo);
			if (virtualDirectories != null)
			{
				foreach (var kvPair in virtualDirectories)
				{
					AddVirtualDirectory(kvPair.Key, kvPair.Value);
				}
			}
			FileTransferStateChangedStatic += OnFileTransferStateChangedStatic;

			LoggerFactory.Log(LOG, TraceEventType.Information, "Creating new " + ToString());
			initializeFromAnnotations();
		}

		/// <summary>
		/// Remove callbacks and virutal directories
		/// </summary>
		~FileTransferVirtualThing()
		{
			FileTransferStateChangedStatic -= OnFileTransferStateChangedStatic;

			if (_vDirs == null)
			{
				return;
			}

			// Keys are copied first because RemoveVirtualDirectory removes from _vDirs.
			// Enumerating the dictionary itself while removing would throw.
			List<string> dirNames = new List<string>(_vDirs.Keys);
			foreach (string dirName in dirNames)
			{
				RemoveVirtualDirectory(dirName);
			}
		}

		#region FileTransferStateChanged

		/// <summary>
		/// Delegate for the static handler, which doesn't care much about the "instance" portion
		/// </summary>
		private static readonly TwApiWrapper.TwWFileTransferDelegate OnFileTransferStateChangedFromCoreApi = (fileRcvd, sourceRepository, sourcePath, sourceFile, sourceChecksum, targetRepository, targetPath, targetFile, targetChecksum, startTime, endTime, duration, state, isComplete, size, transferId, user, message, userdata) =>
		{
			string fileDir;
			if (Convert.ToBoolean(fileRcvd))
			{
				fileDir = "Transfer was received.";
			}
			else
			{
				fileDir = "Transfer was sent.";
			}
			LoggerFactory.Log(LOG, TraceEventType.Information, "FileTransferManager - {0} | thingName:{1} | transferId: {2} | sourcePath: {3} | sourceFile: {4} | sourceChecksum: {5} | targetRepository: {6} | targetPath: {7} | targetFile: {8} | targetChecksum: {9} | startTime: {10} | endTime: {11} | duration: {12} | state: {13} | isComplete: {14} | size: {15} | user: {16} | message: {17} ", fileDir, sourceRepository, transferId, sourcePath, sourceFile, sourceChecksum, targetRepository, targetPath, targetFile, targetChecksum, startTime, endTime, duration, state, Convert.ToBoolean(isComplete), size, user, message);

			// Handover the notification to the static handler
			_fileTransferStateChangedStatic?.Invoke(null, new FileTransferEventArgs(
				fileRcvd,
				sourceRepository,
				sourcePath,
				sourceFile,
				sourceChecksum,
				targetRepository,
				targetPath,
				targetFile,
				targetChecksum,
				startTime,
				endTime,
				duration,
				state,
				isComplete,
				size,
				transferId,
				user,
				message));
		};

		#endregion

		#region File Transfer Virtual Thread Management

		/// <summary>
		/// Initializes the manager that handles all file transfers, or throws an exception in the case of an error
		/// </summary>
		public static void InitializeFileTransferManager(FileTransferInfo configInfo)
		{
			// The first successful call wins for the whole process. The configInfo of every later
			// caller, including later client instances, is ignored until
			// ShutdownFileTransferManager resets the flag.
			if (IsInitialized)
			{
				return;
			}

			// A null config falls back to a default FileTransferInfo.
			FileTransferInfo info = configInfo ?? new FileTransferInfo();
			// The callback is a static readonly delegate, so it stays reachable for the life of
			// the process, however long the native manager keeps it.
			int result = TwApiWrapper.twWFileManager_Create(info.BlockSize, 
				info.MaxFileSize, 
				info.MD5BlockSize, 
				info.Timeout, 
				info.StagingDir, 
				OnFileTransferStateChangedFromCoreApi);
			if (result != 0)
			{
				throw new TwApiException(result, "Error initializing the FileManager.", LOG, "twWFileManager_Create returned {0}.", result);
			}

			// These are set only after native creation succeeds. After a failure IsInitialized
			// stays false, so the next constructor tries again.
			_fileTransferConfigInfo = info;
			IsInitialized = true;
		}

		/// <summary>
		/// Shuts down and cleans up all file transfer manager related things
		/// </summary>
		public static void ShutdownFileTransferManager()
		{
			// After this call, the next InitializeFileTransferManager creates the native manager
			// again with its own config. _fileTransferConfigInfo keeps the old value until then.
			TwApiWrapper.twWFileManager_Delete();
			IsInitialized = false;
		}

		#endregion

		/// <summary>
		/// Registers a directory with the file transfer virtual thing, and calls the native SDK to save it in the native file transfer manager.<br/>
		/// This is preserved if the thing goes into an offline state for the duration of the app run, and is cleared when the app's runtime ends.
		/// </summary>
		/// <param name="dirName">The virtual name of the directory - this is what should be referenced in the file transfer requests. If this virtual dir is already registered, then
		/// this call won't modify the virtual name's target directory</param>
		/// <param name="path">The directory's real path when communicating with the local filesystem</param>
		/// <exception cref="TwApiException">Thrown if an error happens inside of the native code. This will not be thrown if you pass null or empty strings - those will be treated
		/// as failed parameters and do nothing</exception>
		public void AddVirtualDirectory(string dirName, string path)
		{
			AddVirtualDirectory(dirName, path, true);
		}

		/// <summary>
		/// Registers a virtual directory with the file transfer virtual thing, and calls the native SDK to save it in the native file transfer manager<br/>
		/// This is preserved if the thing goes into an offline state for the duration of the app run, and is cleared when the app's runtime ends.
		/// </summary>
		/// <param name="dirName">The virtual name of the directory - this is what should be referenced when the file is transferred. If this virtual dir is already registered, then
		/// this call won't modify the virtual name's target directory</param>
		/// <param name="path">The directory's real path when communicating with the local filesystem</param>
		/// <param name="addToVDirs">If true, it will automatically add the virtual directory to the internal dictionary. False if the internal dictionary already has this information</param>
		/// <exception cref="TwApiException">Thrown if an error happens inside of the native code. This will not be thrown if you pass null or empty strings - those will be treated
		/// as failed parameters and do nothing</exception>
		private void AddVirtualDirectory(string dirName, string path, bool addToVDirs)
		{
			if (!IsInitialized)
			{
				throw new ApplicationException("FileTransferManager has not been initialized.");
			}

			// Null or empty arguments throw an ArgumentException here, before any native call.
			if (string.IsNullOrEmpty(dirName) || string.IsNullOrEmpty(path))
			{
				throw new ArgumentException("Agurment cannot be null");
			}

			// Don't fully abort if the file doesn't exist because that's possible the user will create the file dir on
			// a per-transfer basis
			if (!File.Exists(path) && !Directory.Exists(path))
			{
				LoggerFactory.Log(LOG, TraceEventType.Warning, "Invalid Path for virtual directory [{0}]. Path does not exist [{1}]", dirName, path);
			}

			// Directory name and path go to native code as null-terminated UTF-8 byte arrays. The
			// "\0" is appended before conversion, so "logs" becomes 5 bytes with a trailing zero.
			// The binding name is passed as a plain string.
			int result = TwApiWrapper.twFileManager_AddVirtualDir(getBindingName(),
				Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(dirName + "\0")),
				Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(path + "\0")));
			if (result != 0)
			{
				throw new TwApiException(result, "Error registering virtual directory with the FileManager.", LOG, "twFileManager_AddVirtualDir returned {0}. ThingName: {1} DirName: {2} Path: {3}", result, getBindingName(), dirName, path);
			}

			// The dictionary changes only after the native call succeeds, so a failed registration
			// leaves _vDirs untouched. TryAdd keeps the path already stored when the name is a
			// duplicate.
			if (addToVDirs)
			{
				lock (_vDirsLock)
				{
					_vDirs.TryAdd(dirName, path);
				}
			}
		}

		/// <summary>
		/// Rebinds all virtual directories in the file transfer subsystem - called by the SDK, should not be called by the user
		/// </summary>
		public void BindVirtualDirectories()
		{
			lock (_vDirsLock)
			{
				foreach (KeyValuePair<string, string> kvPair in _vDirs)
				{
					// addToVDirs is false, so the dictionary is not modified while it is being
					// enumerated under the lock. Modifying it here would throw
					// InvalidOperationException.
					AddVirtualDirectory(kvPair.Key, kvPair.Value, false);
				}
			}
		}

		/// <summary>
		/// Removes a virtual directory from being registered in the File Transfer Manager
		/// </summary>
		/// <param name="dirName">The virtual name of the virtual directory to remove from the file transfer subsystem. If null, does nothing</param>
		/// <exception cref="TwApiException">Thrown if an unexpected error occurs in the native code</exception>
		public void RemoveVirtualDirectory(string dirName)
		{
			if (String.IsNullOrEmpty(dirName))
			{
				return;
			}

			// After a shutdown the native call is skipped, but the entry is still dropped locally.
			// If the native call fails, the exception leaves the entry in _vDirs.
			if (IsInitialized)
			{
				int result = TwApiWrapper.twFileManager_RemoveVirtualDir(getBindingName(), dirName);
				if (result != 0)
				{
					throw new TwApiException(result, "Error removing (unregistering) virtual directory from the FileManager.", LOG, "twFileManager_RemoveVirtualDir returned {0}. ThingName: {1} DirName: {2}", result, getBindingName(), dirName);
				}
			}

			lock (_vDirsLock)
			{
				_vDirs.Remove(dirName);
			}
		}

		/// <summary>
		/// Send a file to a remote repository. The file will be transfered to the remote repository, and placed in the specified path using the specified file name.
		/// </summary>
		/// <param name="sourcePath">The source path in the local repository</param>
		/// <param name="sourceFile">The name of the file to send to the remote repository</param>
		/// <param name="targetRepo">The target repository</param>
		/// <param name="targetPath">The path into which the file will be placed in the remote repository</param>
		/// <param name="targetFile">The remote file name into which both the sent files contents will be written.</param>
		/// <param name="timeout">Maximum time to wait for the full of file in milliseconds</param>
		/// <param name="async">If true, the transfer is done asynchronously, and this method returns immediately before the transfer is complete. False means its
		/// a synchronous transfer and this method returns after the transfer completes</param>
		/// <returns>An Id which unique to this specific transfer</returns>
		/// <exception cref="TwApiException">Thrown a native core error occurs</exception>
		public string SendFile(string sourcePath, string sourceFile, string targetRepo, string targetPath, string targetFile, uint timeout, bool async)
		{
			if (!IsInitialized)
			{
				throw new ApplicationException("FileTransferManager has not been initialized.");
			}

			string transferId = null;
			// transferId is filled through the ref parameter and returned as received.
			int result = TwApiWrapper.twWFileManager_SendFile(getBindingName(),
				sourcePath,
				sourceFile,
				targetRepo,
				targetPath,
				targetFile,
				timeout,
				Convert.ToByte(async),
				ref transferId);
			if (result != 0)
			{
				throw new TwApiException(result, "Error sending file to Platform.", LOG, "twWFileManager_SendFile returned {0}. ThingName: {1} SourcePath: {2} SourceFile: {3}", result, getBindingName(), sourcePath, sourceFile);
			}

			return transferId;
		}

		/// <summary>
		/// Gets a file from a remote repository.
		/// </summary>
		/// <param name="sourceRepo">The remote source repository for the file</param>
		/// <param name="sourcePath">The path from which the file will be taken into the remote repository</param>
		/// <param name="sourceFile">The name of the file to get from the remote repository</param>
		/// <param name="targetPath">The local path into which the file will be placed in the local repository</param>
		/// <param name="targetFile">The local file name into which both the sent files contents will be written</param>
		/// <param name="timeout">The maximum time for the full file in seconds</param>
		/// <param name="async">If true, the transfer is done asynchronously, and this method returns immediately before the transfer is complete. False means its
		/// a synchronous transfer and this method returns after the transfer completes</param>
		/// <returns>An Id which unique to this specific transfer</returns>
		public string GetFile(string sourceRepo, string sourcePath, string sourceFile, string targetPath, string targetFile, uint timeout, bool async)
		{
			if (!IsInitialized)
			{
				throw new ApplicationException("FileTransferManager has not been initialized.");
			}

			string transferId = null;
			int result = TwApiWrapper.twWFileManager_GetFile(sourceRepo, 
				sourcePath, 
				sourceFile, 
				getBindingName(),
				targetPath, 
				targetFile, 
				timeout, 
				Convert.ToByte(async),
				ref transferId);
			if (result != 0)
			{
				throw new TwApiException(result, "Error getting file from Platform.", LOG, "twWFileManager_GetFile returned {0}. ThingName: {1} SourceRepository: {2} SourcePath: {3} SourceFile: {4}", result, getBindingName(), sourceRepo, sourcePath, sourceFile);
			}

			return transferId;
		}

		/// <summary>
		/// Allows the user to manually check for stalled transfers. This call is synchronous.<br/>
		/// The SDK can optionally do this if you set the autoCheckStalls config option to true.<br/>
		/// When a transfer fails, FileTransferStateChanged will be called with ErrorState as stateChanged.
		/// </summary>
		public void CheckStalledTransfers()
		{
			if (!IsInitialized)
			{
				throw new ApplicationException("FileTransferManager has not been initialized.");
			}
			TwApiWrapper.twFileManager_CheckStalledTransfers();
		}

		/// <summary>
		/// Generates a list of virtual directories in the form of key value pairs where the key is the virtual 
		/// directory and the value is the real mapped path.
		/// </summary>
		/// <returns>The list of virtual directories to real mapped path.</returns>
		public List<KeyValuePair<string, string>> ListVirtualDirs()
		{
			lock (_vDirsLock)
			{
				return _vDirs.ToList();
			}
		}

		/// <summary>
		/// Get the virtual path by switching out any virtual directories for their real ones
		/// </summary>
		/// <param name="path">This is a virtual filepath hopefully containing virtual directories as its root</param>
		/// <returns>The path will converted into the file system path. So an original path of "/customvdir/temp/myfile.txt" will get changed to include the "real" portion of vdirs.
		/// So instead of "customvdir" the path would be parsed to map to the real directory specified for "customvdir".<br/><br/>If no valid
		/// virtual directories are found in the virtual path, it will return empty.</returns>
		public string getVirtualPath(string path)
		{
			string retPath = "";

			// Split off the file's virtual path. I'm removing empty entries because an incoming "//temp/mydir" won't
			// work for a dictionary search
			var pathPieces = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

			if (pathPieces.Length > 0)
			{
				string virtualDirName = pathPieces[0];
				// The lookup uses the dictionary's default comparer, so virtual directory names
				// are case-sensitive.
				if (_vDirs.ContainsKey(virtualDirName))
				{
					// Found it - our first piece of our path points to a known virtual directory
					string finalPath = _vDirs[virtualDirName];

					// This next bit just means that the user supplied more than just "<virtualdir name>" as their path
					string sourcePath = "";
					if (pathPieces.Length > 1)
					{
						for (int i = 1; i < pathPieces.Length; i++)
						{
							sourcePath = Path.Combine(sourcePath, pathPieces[i]);
						}
						finalPath = Path.Combine(finalPath, sourcePath);
					}

					retPath = finalPath;
				}
			}
			return retPath;
		}

		/// <summary>
		/// A helper method that returns the local path used to store files when they are retrieved using a GetFile command.
		/// </summary>
		/// <returns>The staging directory path.</returns>
		public string getStagingPath()
		{
			// Every constructed instance has this set, because both constructors throw if
			// initialization fails.
			return _fileTransferConfigInfo.StagingDir;
		}

		#region default request processing

		/// <summary>
		/// Retrieves a string object from the value collection with the specified parameters
		/// </summary>
		protected string getStringParam(ValueCollection parameters, string name, string defaultValue)
		{
			string retValue = defaultValue;

			if (parameters.ContainsKey(name))
			{
				// A key that is present with a null value returns null, not defaultValue.
				retValue = (string)parameters.getValue(name);
			}

			return retValue;
		}

		/// <summary>
		/// Retrieves an integer object from the value collection with the specified parameters
		/// </summary>
		protected int getIntegerParam(ValueCollection parameters, string name, int defaultValue)
		{
			int retValue = defaultValue;

			if (parameters.ContainsKey(name))
			{
				object val = parameters.getValue(name);
				// Conversion failures, such as a non-numeric string or a value out of range for
				// int, fall back to defaultValue. Convert rounds half to even, so 2.5 gives 2 and
				// 3.5 gives 4.
				try
				{
					retValue = (int)Convert.ChangeType(val, typeof(int));
				}
				catch (Exception)
				{

				}
			}

			return retValue;
		}

		/// <summary>
		/// Retrieves a double object from the value collection with the specified parameters
		/// </summary>
		protected double getDoubleParam(ValueCollection parameters, string name, double defaultValue)
		{
			double retValue = defaultValue;

			if (parameters.ContainsKey(name))
			{
				// This is an unboxing cast, so the stored value must be exactly a double. A boxed
				// int throws InvalidCastException. The same holds for the bool, string, byte[] and
				// InfoTable getters with their own types.
				retValue = (double)parameters.getValue(name);
			}

			return retValue;
		}

		/// <summary>
		/// Retrieves a byte[] object from the value collection with the specified parameters
		/// </summary>
		protected byte[] getBlobParam(ValueCollection parameters, string name, byte[] defaultValue)
		{
			byte[] retValue = defaultValue;

			if (parameters.ContainsKey(name))
			{
				retValue = (byte[])parameters.getValue(name);
			}

			return retValue;
		}

		/// <summary>
		/// Retrieves a boolean object from the value collection with the specified parameters
		/// </summary>
		protected bool getBooleanParam(ValueCollection parameters, string name, bool defaultValue)
		{
			bool retValue = defaultValue;

			if (parameters.ContainsKey(name))
			{
				retValue = (bool)parameters.getValue(name);
			}

			return retValue;
		}

		/// <summary>
		/// Retrieves an infotable object from the value collection with the specified parameters
		/// </summary>
		protected InfoTable getInfoTableParam(ValueCollection parameters, string name, InfoTable defaultValue)
		{
			InfoTable retValue = defaultValue;

			if (parameters.ContainsKey(name))
			{
				retValue = (InfoTable)parameters.getValue(name);
			}

			return retValue;
		}

		/// <summary>
		/// Validates a path to ensure no relative casting (../) and is an actual file.
		/// </summary>
		protected void validatePath(string path)
		{
			if( String.IsNullOrEmpty(path))
			{
				throw new InvalidRequestException("No Path Was Specified", RESTAPIConstants.StatusCode.STATUS_NOT_ACCEPTABLE);
			}

			// Any ".." substring is rejected, including in plain names such as "v1..2.txt". This
			// is the only content check made on the path.
			if (path.IndexOf("..") >= 0)
			{
					throw new InvalidRequestException("No Relative Paths Are permitted", RESTAPIConstants.StatusCode.STATUS_NOT_ACCEPTABLE);
			}
		}

		/// <summary>
		/// Helper function to check a file with the specified filename for existence
		/// </summary>
		/// <param name="path">Full path and filename of the file to check for existence</param>
		protected void checkFileExists(string path)
		{
			// Either a file or a directory satisfies this check.
			if (!File.Exists(path) && !Directory.Exists(path))
			{
				throw new InvalidRequestException("File Does Not Exist", RESTAPIConstants.StatusCode.STATUS_NOT_FOUND);
			}
		}

		#endregion

		#region To String

		/// <summary>
		/// Returns information about an instance of FileTransferVirtualThing
		/// </summary>
		/// <returns>The String representation of instance</returns>
		public override string ToString()
		{
			ObjectToString objectToString = new ObjectToString(this);
			objectToString.append("name", getName());

			lock (_vDirsLock)
			{
				foreach (var kvPair in _vDirs)
				{
					objectToString.append(kvPair.Key, kvPair.Value);
				}
			}

			objectToString.append("stagingPath", getStagingPath());
			return objectToString.ToString();
		}

		#endregion

		/// <summary>
		/// Static field initializers run in textual order, so LOG is assigned after
		/// OnFileTransferStateChangedFromCoreApi. That is fine because the lambda reads LOG only
		/// when it is invoked, not when it is created.
		/// </summary>
		private static readonly TraceSource LOG = LoggerFactory.getLogger(typeof(FileTransferVirtualThing));
	}
}
