/*
 * Reads 16-, 32- and 64-bit integers and doubles most significant byte first. Other reads keep
 * BinaryReader's little-endian order.
 */
using System;
using System.Buffers.Binary;
using System.IO;

namespace com.quararex.common.utils
{
	/// <summary>
	/// A BinaryReader of numbers in network byte order (big-endian).
	/// </summary>
	public class NetworkBinaryReader : BinaryReader
	{
		public NetworkBinaryReader(Stream input) : base(input)
		{
		}

		public override short ReadInt16()
		{
			// For example, bytes 01 00 read as 256. Fewer than two bytes left makes
			// BinaryPrimitives throw.
			return BinaryPrimitives.ReadInt16BigEndian(ReadBytes(2));
		}

		public override int ReadInt32()
		{
			return BinaryPrimitives.ReadInt32BigEndian(ReadBytes(4));
		}

		public override long ReadInt64()
		{
			return BinaryPrimitives.ReadInt64BigEndian(ReadBytes(8));
		}

		public override double ReadDouble()
		{
			return BitConverter.Int64BitsToDouble(ReadInt64());
		}
	}
}
