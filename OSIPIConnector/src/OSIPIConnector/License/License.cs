/*
 * Reads, checks and writes licence files. A licence pairs a machine signature with an expiration
 * date, and it is valid only on the machine whose Signature matches, and only before that date.
 * The file constructor reads and GenerateLicenseFile writes the same encrypted "signature;ticks"
 * text, so a file written by one is read by the other. Signature hashes /etc/machine-id where that
 * file exists, and otherwise the machine name.
 */
using com.quararex.Configuration;
using com.quararex.osipi.MachineSignature;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace com.quararex.osipi.LicenseGenerator
{
    /// <summary>
    /// A licence for this machine's signature until an expiration date; its file is "signature;expiration ticks", encrypted
    /// </summary>
    public class License
    {
        private readonly string signature;
        private readonly DateTime expirationDate;

        public License(string path)
        {
            try
            {
                string[] properties = Crypto.Decrypt(File.ReadAllText(path)).Split(';');
                signature = properties[0];
                expirationDate = new DateTime(Convert.ToInt64(properties[1]));
            }
            catch (Exception e) when (!(e is FileNotFoundException))
            {
                // A missing file passes through as FileNotFoundException, so callers can tell an
                // absent licence from a broken one. Bad Base64, a wrong key, a missing field or a
                // non-numeric tick count all become InvalidLicenseException.
                throw new InvalidLicenseException("License file is not valid: " + e.Message);
            }
        }

        public License(Signature signature, DateTime expirationDate)
        {
            this.signature = signature.ToString();
            this.expirationDate = expirationDate;
        }

        public bool IsValid()
        {
            // Recomputes this machine's signature on each call, so a licence file copied to
            // another machine fails here.
            return signature == new Signature().ToString() && GetTicksLeft() > 0;
        }

        public long GetTicksLeft()
        {
            // Ticks are 100 ns in local time: one day left is 864,000,000,000. The result is zero
            // or negative once the date has passed.
            return expirationDate.Ticks - DateTime.Now.Ticks;
        }

        public DateTime GetExpirationDate()
        {
            return expirationDate;
        }

        public void GenerateLicenseFile(string path)
        {
            File.WriteAllText(path, Crypto.Encrypt(signature + ";" + expirationDate.Ticks));
        }
    }

    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message) : base(message)
        {
        }
    }

    public class ShortLicenseTermException : Exception
    {
        public ShortLicenseTermException(string message) : base(message)
        {
        }
    }
}

namespace com.quararex.osipi.MachineSignature
{
    /// <summary>
    /// The signature of this machine: a hash of its machine id (or, without one, its name)
    /// </summary>
    public class Signature
    {
        private const string MachineIdFile = "/etc/machine-id";
        private readonly string value;

        public Signature()
        {
            // Trim drops the trailing newline, so it does not change the hash.
            string id = File.Exists(MachineIdFile) ? File.ReadAllText(MachineIdFile).Trim() : Environment.MachineName;
            // Uppercase hex of the 32-byte hash: always 64 characters.
            value = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id)));
        }

        public override string ToString()
        {
            return value;
        }
    }
}

namespace com.quararex.osipi.OSIPILicense
{
    public class LicenseNotFoundException : Exception
    {
        public LicenseNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
