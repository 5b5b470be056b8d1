using System;

namespace com.quararex.communications.client.things.filetransfer
{
	/// <summary>
	/// Handler for all file transfer events.
	/// </summary>
	public class FileTransferEventArgs: EventArgs
	{
		/// <summary>
		/// True if this platform received a file. False if it sent a file
		/// </summary>
		public bool FileRcvd { get; private set; }

		/// <summary>
		/// The source repo for the file
		/// </summary>
		internal string SourceRepository { get; private set; }

		/// <summary>
		/// The source path for the file
		/// </summary>
		public string SourcePath { get; private set; }

		/// <summary>
		/// The source file name
		/// </summary>
		public string SourceFile { get; private set; }

		/// <summary>
		/// The file's checksum
		/// </summary>
		public string SourceChecksum { get; private set; }

		/// <summary>
		/// The target repo that the file is going to. This could be null if this platform received the file - in which case its the same as the binding name.
		/// </summary>
		public string TargetRepository { get; private set; }

		/// <summary>
		/// The source path for the file. Can be null if this platform received the file - will be the path we put the staged file into
		/// </summary>
		public string TargetPath { get; private set; }

		/// <summary>
		/// The source file for the file. Can be null if this platform received the file - will be the filename of the staged file
		/// </summary>
		public string TargetFile { get; private set; }

		/// <summary>
		/// The file's checksum. Can be null if this platform received the file
		/// </summary>
		public string TargetChecksum { get; private set; }

		/// <summary>
		/// The timestamp of when the transfer was started
		/// </summary>
		public ulong StartTime { get; private set; }

		/// <summary>
		/// The timestamp of then the transfer completed
		/// </summary>
		public ulong EndTime { get; private set; }

		/// <summary>
		/// How many seconds it took to transfer the file
		/// </summary>
		public int Duration { get; private set; }

		/// <summary>
		/// The current state of the file transfer. Will align to DataChangeType
		/// </summary>
		public string State { get; private set; }

		/// <summary>
		/// If true, the transfer is complete
		/// </summary>
		public bool IsComplete { get; private set; }

		/// <summary>
		/// How big the file is
		/// </summary>
		public double Size { get; private set; }

		/// <summary>
		/// The id used for this specific file transfer
		/// </summary>
		public string TransferId { get; private set; }

		/// <summary>
		/// The user who transferred the file. Can be null if this platform received the file
		/// </summary>
		public string User { get; private set; }

		/// <summary>
		/// Error message for the file transfer
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// Internal constructor
		/// </summary>
		/// <param name="fileRcvd">True if the file was received by this edge, False if we sent the file</param>
		/// <param name="sourceRepository">The source repo</param>
		/// <param name="sourcePath">The source path</param>
		/// <param name="sourceFile">The source filename</param>
		/// <param name="sourceChecksum">The source file's checksum</param>
		/// <param name="targetRepository">The target repo</param>
		/// <param name="targetPath">The target path</param>
		/// <param name="targetFile">The target filename</param>
		/// <param name="targetChecksum">The target file's checksum</param>
		/// <param name="startTime">The timestamp of when the transfer started</param>
		/// <param name="endTime">The timestamp of when the transfer completed</param>
		/// <param name="duration">How long it took to transfer this file</param>
		/// <param name="state">The current state of the transfer. Will equal DataChangeType</param>
		/// <param name="isComplete">If True, the transfer reached a completed state - could be failed or succeeded</param>
		/// <param name="size">How big the file was</param>
		/// <param name="transferId">The id of this file transfer</param>
		/// <param name="user">The user who did the transfer</param>
		/// <param name="message">The error message for the transfer</param>
		internal FileTransferEventArgs(byte fileRcvd, string sourceRepository, string sourcePath, string sourceFile, string sourceChecksum, string targetRepository, string targetPath, string targetFile, string targetChecksum, ulong startTime, ulong endTime, int duration, string state, byte isComplete, double size,
			string transferId, string user, string message)
		{
			// Convert.ToBoolean on a byte yields false only for zero. Any nonzero value, not just
			// 1, yields true.
			FileRcvd = Convert.ToBoolean(fileRcvd);
			// SourceRepository has an internal setter and getter, unlike the other properties, so
			// only code in this assembly can read it.
			SourceRepository = sourceRepository;
			SourcePath = sourcePath;
			SourceFile = sourceFile;
			SourceChecksum = sourceChecksum;
			TargetRepository = targetRepository;
			TargetPath = targetPath;
			TargetFile = targetFile;
			TargetChecksum = targetChecksum;
			// StartTime, EndTime and Duration are each stored as passed. Duration is not derived
			// from the two timestamps, so the three agree only if the caller makes them agree.
			StartTime = startTime;
			EndTime = endTime;
			Duration = duration;
			// Kept as the raw string and not parsed into DataChangeType here, so an unrecognized
			// state passes through unchanged.
			State = state;
			// Uses the same byte rule as FileRcvd. For example, 0 gives false, while 1 or 255
			// gives true.
			IsComplete = Convert.ToBoolean(isComplete);
			// Stored as given. No unit conversion happens here.
			Size = size;
			TransferId = transferId;
			User = user;
			// The null-for-received-file notes on the target and user fields are not enforced
			// here. Every argument, including null, is stored verbatim.
			Message = message;
		}
	}
}
