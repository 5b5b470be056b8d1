using System;
using System.IO;
using com.quararex.communications.common;

namespace com.quararex.communications.client
{
	/// <summary>The certificate file of a TLS connection.</summary>
	public class CertFileInfo
	{
		public string FilePath { get; set; }
		public int CertType { get; set; }
	}

	/// <summary>The private key file of a TLS client certificate.</summary>
	public class KeyFileInfo
	{
		public string FilePath { get; set; }
		public string Passphrase { get; set; }
		public int KeyType { get; set; }
	}

	/// <summary>The X509 fields the server certificate is checked against.</summary>
	public class X509FieldsInfo
	{
		public string Subject_cn { get; set; }
		public string Subject_o { get; set; }
		public string Subject_ou { get; set; }
		public string Issuer_cn { get; set; }
		public string Issuer_o { get; set; }
		public string Issuer_ou { get; set; }
	}

	/// <summary>The proxy the connection goes through, with its user and password claims.</summary>
	public class ProxyInfo
	{
		public string Host { get; set; }
		public ushort Port { get; set; }
		public SecurityClaims Claims { get; set; }
	}

	/// <summary>The share of each period the connection is kept open (percent; 0 or 100: always).</summary>
	public class DutyCycleInfo
	{
		/// <summary>
		/// Percentage of each Period during which the connection stays open; the default of 100
		/// keeps it open for the whole period.
		/// </summary>
		public byte DutyCycle { get; set; } = 100;
		public uint Period { get; set; }
	}

	/// <summary>The settings of the tunnel manager.</summary>
	public class TunnelManagerInfo
	{
	}

	/// <summary>The settings of the file transfer manager.</summary>
	public class FileTransferInfo
	{
		/// <summary>
		/// Built per instance from the temp directory. Initialization always passes this default,
		/// never a configured value, as the file transfer staging directory.
		/// </summary>
		public string StagingDir { get; set; } = Path.Combine(Path.GetTempPath(), "quararex_staging");
		public uint BlockSize { get; set; } = 8000;
		/// <summary>
		/// Needs ulong because the default of eight billion bytes exceeds the uint maximum of about
		/// 4.29 billion.
		/// </summary>
		public ulong MaxFileSize { get; set; } = 8000000000;
		public ushort MD5BlockSize { get; set; } = 6400;
		public uint Timeout { get; set; } = 30000;
	}
}
