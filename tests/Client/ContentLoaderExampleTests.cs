/*
 * Runs the ContentLoaderExample program as a separate process bound to a local Platform, and
 * checks its fetch and post services against a small HTTP site served by the test. Site answers
 * requests from a background thread. The test waits until the loader answers, then calls each
 * service and reads its result out of the returned rows. The platform and the site are disposed by
 * using, and the example process is killed in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using OSIPIConnector.Tests.Support;
using Xunit;

namespace OSIPIConnector.Tests.Client
{
	public class ContentLoaderExampleTests
	{
		/// <summary>A local web site: GET /text, GET /json, POST /type answering the posted content type, POST /xml answering the posted body, and POST /echo answering it as JSON.</summary>
		private static HttpListener Site(int port)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(() =>
			{
				// The loop runs until the listener stops. GetContext then throws and the thread
				// returns, which is how disposing the listener ends it.
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); } catch (Exception) { return; }
					string body = new StreamReader(context.Request.InputStream).ReadToEnd();
					// Any path other than the four named ones, such as /echo, wraps the posted
					// body as the value of "echo", so a body of 7 answers {"echo":7}.
					string answer = context.Request.Url.AbsolutePath == "/text" ? "hello from the site"
						: context.Request.Url.AbsolutePath == "/json" ? "{\"pump\":\"P1\",\"flow\":12.5}"
						: context.Request.Url.AbsolutePath == "/type" ? context.Request.ContentType ?? "none"
						: context.Request.Url.AbsolutePath == "/xml" ? body
						: "{\"echo\":" + body + "}";
					byte[] bytes = Encoding.UTF8.GetBytes(answer);
					// Write failures are swallowed, so a client that hung up does not end the
					// serving thread.
					try { context.Response.OutputStream.Write(bytes, 0, bytes.Length); context.Response.Close(); } catch (Exception) { }
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		[Fact]
		public void ContentLoaderFetchesAndPostsThroughThePlatform()
		{
			// The port is picked before the site starts because the site URL is built into every
			// service argument.
			int sitePort = Platform.FreePort();
			string site = "http://127.0.0.1:" + sitePort;
			using (Platform platform = new Platform())
			using (HttpListener listener = Site(sitePort))
			{
				StringBuilder output = new StringBuilder();
				Process example = Platform.Start("ContentLoaderExample.dll", AppContext.BaseDirectory, output, platform.Uri, Platform.Key, "Loader");
				try
				{
					// Polls with a real GetText call until the example has connected and is bound
					// as "Loader".
					Platform.Wait(() => platform.Service("Loader", "GetText", "{\"url\":\"" + site + "/text\"}").Status == HttpStatusCode.OK, "the content loader to be bound");

					var text = platform.Service("Loader", "GetText", "{\"url\":\"" + site + "/text\"}");
					Assert.Equal("hello from the site", (string)JObject.Parse(text.Body)["rows"][0]["result"]);

					var json = platform.Service("Loader", "GetJSON", "{\"url\":\"" + site + "/json\"}");
					Assert.Equal(12.5, (double)JObject.Parse(json.Body)["rows"][0]["result"]["flow"]);

					var posted = platform.Service("Loader", "PostJSON", "{\"url\":\"" + site + "/echo\",\"content\":{\"level\":3}}");
					Assert.Equal(3, (int)JObject.Parse(posted.Body)["rows"][0]["result"]["echo"]["level"]);

					// Binary content travels as Base64 in both directions. "7" is encoded for the
					// request, echoed back as {"echo":7}, and the result is decoded before
					// comparing.
					var binary = platform.Service("Loader", "PostBinary", "{\"url\":\"" + site + "/echo\",\"content\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("7")) + "\"}");
					Assert.Equal("{\"echo\":7}", Encoding.UTF8.GetString(Convert.FromBase64String((string)JObject.Parse(binary.Body)["rows"][0]["result"])));
					foreach (string service in new[] { "PostXML", "PutXML" })
					{
						var xml = platform.Service("Loader", service, "{\"url\":\"" + site + "/xml\",\"content\":\"<level>3</level>\"}");
						Assert.Equal("<level>3</level>", (string)JObject.Parse(xml.Body)["rows"][0]["result"]);
					}
					// /type answers the Content-Type the loader sent, so this checks that mimeType
					// is passed through as the request content type.
					var image = platform.Service("Loader", "PostImage", "{\"url\":\"" + site + "/type\",\"content\":\"iVBORw0=\",\"mimeType\":\"image/png\"}");
					Assert.Equal("image/png", Encoding.UTF8.GetString(Convert.FromBase64String((string)JObject.Parse(image.Body)["rows"][0]["result"])));

					// Nothing listens on a fresh free port, so with a timeout of 5 the fetch
					// fails. The loader must answer 500 and keep running.
					var failed = platform.Service("Loader", "GetText", "{\"url\":\"http://127.0.0.1:" + Platform.FreePort() + "/none\",\"timeout\":5}");
					Assert.Equal(HttpStatusCode.InternalServerError, failed.Status);
					Assert.False(example.HasExited);
				}
				finally
				{
					// Kill(true) also ends any child processes of the example.
					example.Kill(true);
				}
			}
		}
	}
}
