/*
 * Runs the component installer against a local Platform, covering extension upload, remote thing
 * creation and the plain thing lifecycle. Each test starts its own platform. Failed REST calls
 * surface as WebException, which carries the platform's status code in its response.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using com.quararex.osipi;
using OSIPIConnector.Tests.Support;
using Xunit;

namespace OSIPIConnector.Tests.Connector
{
	public class InstallerTests
	{
		/// <summary>
		/// Talks to the platform on the loopback address at its port, using the given app key.
		/// </summary>
		private static QuaraRexComponentInstaller Installer(Platform platform, string key = Platform.Key)
		{
			return new QuaraRexComponentInstaller("127.0.0.1", platform.Port, key);
		}

		[Fact]
		public void ExtensionIsUploadedOnceThenTheRemoteThingIsCreated()
		{
			using (Platform platform = new Platform())
			{
				QuaraRexComponentInstaller installer = Installer(platform);
				Assert.False(installer.IsExtensionAvailable("OSIPILibrary"));
				// Before the extension is uploaded, the platform answers 404 to remote thing
				// creation.
				WebException refused = Assert.Throws<WebException>(() => installer.CreateRemoteThing("Remote1"));
				Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)refused.Response).StatusCode);

				installer.UploadExtensionToQuaraRex();
				Assert.True(installer.IsExtensionAvailable("OSIPILibrary"));
				Assert.Equal("1.0.0", installer.GetExtensionPacakgeVersion("OSIPILibrary"));
				// A second upload, made once the extension is present, must not upload again, so
				// the platform logs the upload message only once.
				installer.UploadExtensionToQuaraRex();
				Assert.Single(Regex.Matches(platform.Output, "extension package uploaded"));

				Assert.True(installer.CreateRemoteThing("Remote1"));
				Assert.True(installer.IsThingCreated("Remote1"));
				Assert.False(installer.IsThingCreated("NeverCreated"));
			}
		}

		[Fact]
		public void ThingIsCreatedEnabledRestartedAndDeleted()
		{
			using (Platform platform = new Platform())
			{
				QuaraRexComponentInstaller installer = Installer(platform);
				installer.CreateThing("Pump7");
				Assert.True(installer.IsThingCreated("Pump7"));
				Assert.True(installer.EnableThing("Pump7"));
				installer.RestartThing("Pump7");
				installer.DeleteThing("Pump7");
				Assert.False(installer.IsThingCreated("Pump7"));
			}
		}

		[Fact]
		public void WrongAppKeyFailsWithThePlatformsRefusal()
		{
			using (Platform platform = new Platform())
			{
				// A wrong key is refused with 401 on the very first call.
				WebException refused = Assert.Throws<WebException>(() => Installer(platform, "wrong-key").IsThingCreated("OSIPIThing"));
				Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
			}
		}
	}
}
