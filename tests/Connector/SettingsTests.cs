/*
 * Checks that settings survive a new OSIPIConfiguration instance. Values set on one instance are
 * written to the config file beside the test binaries without appearing as plain text. A second
 * instance then reads them back unchanged.
 */
using System;
using System.IO;
using com.quararex.osipi;
using Xunit;

namespace OSIPIConnector.Tests.Connector
{
	public class SettingsTests
	{
		[Fact]
		public void SettingsAreStoredEncryptedAndReadBackPlainAfterARestart()
		{
			string file = Path.Combine(AppContext.BaseDirectory, "OSIPIConnector.config");
			// Removing any earlier file makes the first instance start from its defaults, such as
			// the pidemo username.
			File.Delete(file);
			try
			{
				OSIPIConfiguration config = new OSIPIConfiguration();
				Assert.Equal("pidemo", config.Username);
				config.Username = "operator";
				config.Password = "s3cret!";
				config.AFAttributeScanRate = "2500";

				// Reading right after the setters means each setter must already have saved the
				// file.
				string text = File.ReadAllText(file);
				Assert.DoesNotContain("operator", text);
				Assert.DoesNotContain("s3cret!", text);
				Assert.DoesNotContain("2500", text);

				OSIPIConfiguration restarted = new OSIPIConfiguration();
				Assert.Equal("operator", restarted.Username);
				Assert.Equal("s3cret!", restarted.Password);
				Assert.Equal("2500", restarted.AFAttributeScanRate);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
