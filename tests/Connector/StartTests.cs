/*
 * Runs the connector as a separate process, with or without a test platform, and checks what a
 * start leaves behind. That covers the config and trial licence files, the services the platform
 * can call, the exit code, and the licence messages that stop or warn at start-up.
 * Support.Connector owns the working folder and the process, and Platform records its output for
 * counting and waiting.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using com.quararex.Configuration;
using com.quararex.osipi.LicenseGenerator;
using com.quararex.osipi.MachineSignature;
using Newtonsoft.Json.Linq;
using OSIPIConnector.Tests.Support;
using Xunit;

namespace OSIPIConnector.Tests.Connector
{
	public class StartTests
	{
		/// <summary>
		/// Counts literal occurrences; Regex.Escape stops characters in the phrase from acting as a
		/// pattern.
		/// </summary>
		private static int Count(string text, string what)
		{
			return Regex.Matches(text, Regex.Escape(what)).Count;
		}

		[Fact]
		public void FirstStartInstallsOnceAndServesThroughThePlatform()
		{
			using (Platform platform = new Platform())
			using (Support.Connector connector = new Support.Connector(platform))
			{
				connector.StartBound(platform);
				Assert.False(File.Exists(Path.Combine(connector.Folder, "app.config")));
				string config = File.ReadAllText(Path.Combine(connector.Folder, "OSIPIConnector.config"));
				Assert.Contains(platform.Port.ToString(), config);
				Assert.DoesNotContain(Platform.Key, config);
				Assert.True(File.Exists(Path.Combine(connector.Folder, "osipi.lic")));
				int days = (int)JObject.Parse(platform.Service(Support.Connector.Thing, "GetOsipiLicenseDaysLeft").Body)["rows"][0]["result"];
				// A freshly written trial licence may report 29 or 30 days, so the test does not
				// depend on how a partial day is counted.
				Assert.InRange(days, 29, 30);
				Assert.Equal(HttpStatusCode.OK, platform.Service("OSIPIGateway", "GetVersion").Status);
				Assert.Equal(0, connector.Stop());

				// The second start against the same folder and platform must not repeat the
				// install: each install message appears once across both starts.
				connector.StartBound(platform);
				Assert.Equal(1, Count(platform.Output, "extension package uploaded"));
				Assert.Equal(1, Count(platform.Output, "remote thing created"));
				Assert.Equal(0, connector.Stop());
			}
		}

		[Fact]
		public void ShutdownServiceEndsTheProgram()
		{
			using (Platform platform = new Platform())
			using (Support.Connector connector = new Support.Connector(platform))
			{
				connector.StartBound(platform);
				platform.Service(Support.Connector.Thing, "Shutdown");
				Assert.True(connector.WaitForExit(), connector.Output);
				Assert.Equal(0, connector.Process.ExitCode);
			}
		}

		/// <summary>
		/// Starts a connector with no platform after licence has written a file at the licence
		/// path. With exits set, the process must end with a nonzero code; otherwise it waits only
		/// until the client starts. Either way the captured output is returned for message checks.
		/// </summary>
		private static string RunWithLicence(Action<string> licence, bool exits = true)
		{
			using (Support.Connector connector = new Support.Connector(null))
			{
				licence(Path.Combine(connector.Folder, "osipi.lic"));
				connector.Start();
				if (exits)
				{
					Assert.True(connector.WaitForExit(), connector.Output);
					Assert.NotEqual(0, connector.Process.ExitCode);
				}
				else
				{
					Platform.Wait(() => connector.Output.Contains("Starting OSIPI client"), "the connector to start");
				}
				return connector.Output;
			}
		}

		[Fact]
		public void LicenceRulesHoldAtTheStart()
		{
			Assert.Contains("License expired", RunWithLicence(path => new License(new Signature(), DateTime.Now.AddDays(-1)).GenerateLicenseFile(path)));
			Assert.Contains("License invalid", RunWithLicence(path => File.WriteAllText(path, Crypto.Encrypt("ANOTHERMACHINE;" + DateTime.Now.AddDays(20).Ticks))));
			// Two and a half days ahead is reported as 2 days left, so the count is whole days
			// rounded down, and this licence does not stop the start.
			Assert.Contains("License expires shortly, days left: 2", RunWithLicence(path => new License(new Signature(), DateTime.Now.AddDays(2.5)).GenerateLicenseFile(path), false));

			using (Support.Connector connector = new Support.Connector(null))
			{
				connector.Start();
				Platform.Wait(() => File.Exists(Path.Combine(connector.Folder, "osipi.lic")), "the trial licence");
				connector.Stop();
				// Deleting the licence made on the first start must not allow a second trial: the
				// restart fails instead of writing a new file.
				File.Delete(Path.Combine(connector.Folder, "osipi.lic"));
				connector.Start();
				Assert.True(connector.WaitForExit());
				Assert.NotEqual(0, connector.Process.ExitCode);
				Assert.Contains("Trial license has been already generated", connector.Output);
			}
		}
	}
}
