using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OSIPIConnector.Tests.Support
{
	/// <summary>
	/// The platform stand-in, started as its own process on a free loopback port, and the REST calls a platform user makes.
	/// </summary>
	public sealed class Platform : IDisposable
	{
		public const string Key = "test-app-key";
		private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };

		private readonly Process _process;
		private readonly StringBuilder _output = new StringBuilder();
		public readonly int Port = FreePort();
		public readonly string Folder = Directory.CreateTempSubdirectory("platform").FullName;

		public Platform()
		{
			_process = Start("QuaraRexPlatform.dll", AppContext.BaseDirectory, _output, Port.ToString(), Key, Path.Combine(Folder, "files"));
			Wait(() => Output.Contains("listening"), "the platform to listen");
		}

		public string Uri { get { return "ws://127.0.0.1:" + Port + "/Quararex/WS"; } }

		public string Output { get { lock (_output) return _output.ToString(); } }

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Binding port 0 lets the operating system choose an unused port; reading it back and
			// stopping the listener leaves that number for the child process to bind.
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static Process Start(string dll, string folder, StringBuilder output, params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
			info.ArgumentList.Add(Path.Combine(folder, dll));
			foreach (string arg in args) info.ArgumentList.Add(arg);
			Process process = new Process { StartInfo = info };
			// Both streams feed one builder under a lock, because these handlers run on other
			// threads; the Output property reads under the same lock. A null line marks the end of
			// a stream and is skipped.
			DataReceivedEventHandler collect = (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
			process.OutputDataReceived += collect;
			process.ErrorDataReceived += collect;
			process.Start();
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			return process;
		}

		public static void Wait(Func<bool> condition, string what, int seconds = 60)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				// The condition is checked before the deadline, so one that already holds returns
				// at once; with the default 60 seconds and 100 ms sleeps, that is about 600 checks
				// before the timeout.
				if (watch.Elapsed.TotalSeconds > seconds) throw new TimeoutException("Waited in vain for " + what);
				Thread.Sleep(100);
			}
		}

		public (HttpStatusCode Status, string Body) Send(HttpMethod method, string path, string json = null, string key = Key)
		{
			HttpRequestMessage request = new HttpRequestMessage(method, "http://127.0.0.1:" + Port + path);
			request.Headers.Add("AppKey", key);
			if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
			HttpResponseMessage response = Http.Send(request);
			// Non-success statuses are returned to the caller rather than thrown.
			return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
		}

		public (HttpStatusCode Status, string Body) Service(string thing, string service, string json = "{}", string key = Key)
		{
			return Send(HttpMethod.Post, "/Quararex/Things/" + thing + "/Services/" + service, json, key);
		}

		/// <summary>Calls a service that must answer the given status; its result rows when that is 200.</summary>
		public JArray Rows(string thing, string service, string json, HttpStatusCode status = HttpStatusCode.OK)
		{
			var (code, body) = Service(thing, service, json);
			Assert.True(code == status, service + ": " + code + " " + body);
			// On 200 the body must be a JSON object holding a "rows" array; any other expected
			// status yields null.
			return code == HttpStatusCode.OK ? (JArray)JObject.Parse(body)["rows"] : null;
		}

		public void Dispose()
		{
			try { _process.Kill(true); _process.WaitForExit(); Directory.Delete(Folder, true); } catch (Exception) { }
		}
	}
}
