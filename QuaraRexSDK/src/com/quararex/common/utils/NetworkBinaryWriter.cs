/*
 * Writes 16-, 32- and 64-bit integers and doubles most significant byte first, the order
 * NetworkBinaryReader reads. Other writes keep BinaryWriter's little-endian order.
 */
using System;
using System.Buffers.Binary;
using System.IO;

namespace com.quararex.common.utils
{
	/// <summary>
	/// A BinaryWriter of numbers in network byte order (big-endian).
	/// </summary>
	public class NetworkBinaryWriter : BinaryWriter
	{
		public NetworkBinaryWriter(Stream output) : base(output)
		{
		}

		public override void Write(short value)
		{
			byte[] bytes = new byte[2];
			// For example, 256 is written as 01 00.
			BinaryPrimitives.WriteInt16BigEndian(bytes, value);
			base.Write(bytes);
		}

		public override void Write(int value)
		{
			byte[] bytes = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(bytes, value);
			base.Write(bytes);
		}

		public override void Write(long value)
		{
			byte[] bytes = new byte[8];
			BinaryPrimitives.WriteInt64BigEndian(bytes, value);
			base.Write(bytes);
		}

		public override void Write(double value)
		{
			// The double's IEEE bits go out as a big-endian long, matching
			// NetworkBinaryReader.ReadDouble.
			Write(BitConverter.DoubleToInt64Bits(value));
		}
	}
}
