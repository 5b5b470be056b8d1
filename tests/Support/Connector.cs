using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace OSIPIConnector.Tests.Support
{
	/// <summary>
	/// The connector program installed afresh in a folder of its own (trial.aes as it ships, the AF stand-in's sample data
	/// beside it), started as its own process with an app.config that points it at a platform.
	/// </summary>
	public sealed class Connector : IDisposable
	{
		public const string Thing = "OSIPIThing";
		/// <summary>
		/// Four levels up from the test output folder, tests/bin/Debug/net10.0/, which is the
		/// repository root.
		/// </summary>
		private static readonly string Repository = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

		public readonly string Folder = Directory.CreateTempSubdirectory("connector").FullName;
		private readonly StringBuilder _output = new StringBuilder();
		public Process Process;

		public Connector(Platform platform)
		{
			// The test build's configuration folder, e.g. "Debug" from ".../bin/Debug/net10.0/",
			// so the connector is taken from the same configuration.
			string configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/')));
			string program = Path.Combine(Repository, "OSIPIConnector/bin", configuration, "net10.0");
			foreach (string file in Directory.GetFiles(program))
			{
				File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
			}
			// Overwrites because trial.aes may already have come over with the build output.
			File.Copy(Path.Combine(Repository, "OSIPIConnector/trial.aes"), Path.Combine(Folder, "trial.aes"), true);
			// File.Delete does not throw for a missing file, so each run starts without a licence
			// or an earlier config.
			File.Delete(Path.Combine(Folder, "osipi.lic"));
			File.Delete(Path.Combine(Folder, "OSIPIConnector.config"));
			// Without a platform, a port with no listener is used, so the connector has nothing to
			// reach.
			File.WriteAllText(Path.Combine(Folder, "app.config"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>"
				+ "<add key=\"TwxAddress\" value=\"127.0.0.1\"/><add key=\"TwxPort\" value=\"" + (platform == null ? Platform.FreePort() : platform.Port) + "\"/>"
				+ "<add key=\"AppKey\" value=\"" + Platform.Key + "\"/><add key=\"ThingName\" value=\"" + Thing + "\"/>"
				+ "<add key=\"DisableEncryption\" value=\"true\"/><add key=\"PIServerName\" value=\"PISRV01\"/><add key=\"AFServerName\" value=\"AFSRV01\"/>"
				+ "</appSettings></configuration>");
		}


		/// <summary>
		/// Output is appended from the process's reader threads.
		/// </summary>
		public string Output { get { lock (_output) return _output.ToString(); } }

		public Connector Start()
		{
			Process = Platform.Start("OSIPIConnector.dll", Folder, _output);
			return this;
		}

		/// <summary>Starts the connector and waits until the platform reaches its thing.</summary>
		public Connector StartBound(Platform platform)
		{
			Start();
			// Ends early if the process exits, so a crash costs no 120 seconds. A 200 from this
			// service is taken as the sign of binding.
			Platform.Wait(() => Process.HasExited || platform.Service(Thing, "GetOsipiLicenseDaysLeft").Status == HttpStatusCode.OK, "the connector to be bound", 120);
			if (Process.HasExited) throw new Exception("The connector stopped: " + Output);
			return this;
		}

		/// <summary>Sends SIGTERM, as a service manager does, and waits for the end.</summary>
		public int Stop()
		{
			Process.Start("kill", "-TERM " + Process.Id).WaitForExit();
			if (!WaitForExit()) throw new TimeoutException("The connector did not stop: " + Output);
			// Exit code of the shutdown, for tests to check.
			return Process.ExitCode;
		}

		/// <summary>Waits up to a minute for the end, then for the last of its output.</summary>
		public bool WaitForExit()
		{
			if (!Process.WaitForExit(60000)) return false;
			// The timed wait can return before the redirected output is read to the end; this
			// overload waits for that too.
			Process.WaitForExit();
			return true;
		}

		public void Dispose()
		{
			try
			{
				// Kills the whole process tree.
				if (Process != null && !Process.HasExited) Process.Kill(true);
				Process?.WaitForExit();
				// Errors are swallowed so cleanup never fails a test.
				Directory.Delete(Folder, true);
			}
			catch (Exception) { }
		}
	}

	/// <summary>A platform and a connector shared by the tests of one class; the derived fixture prepares and starts the connector.</summary>
	public abstract class ConnectorFixture : IDisposable
	{
		public readonly Platform Platform = new Platform();
		public readonly Connector Connector;

		protected ConnectorFixture()
		{
			// The connector needs the platform's port, so the platform is created first.
			Connector = new Connector(Platform);
		}

		public void Dispose()
		{
			// Connector before platform.
			Connector.Dispose();
			Platform.Dispose();
		}
	}
}
