/*
 * Turns primitive values and strings into byte arrays, and reads whole streams into bytes or UTF-8
 * text. Each number and boolean converter writes one value through a NetworkBinaryWriter into a
 * fresh MemoryStream and returns its bytes. readStreamToString builds on readStreamToByteArray,
 * which grows its result through appendArray.
 */
using System;
using System.IO;
using System.Text;

namespace com.quararex.common.utils
{
    public class StreamUtilities
    {
        public static MemoryStream byteArrayToStream(byte[] data)
        {
            return new MemoryStream(data);
        }

        public static byte[] integerToBytes(int value)
        {
            MemoryStream stream = new MemoryStream();
            using(NetworkBinaryWriter br = new NetworkBinaryWriter(stream))
            {
                br.Write(value);
            }

            // ToArray runs after the writer is disposed, so all buffered output has reached the
            // stream; MemoryStream.ToArray still returns the contents even if that disposal closed
            // the stream.
            return stream.ToArray();
        }

        public static byte[] longToBytes(long value)
        {
            MemoryStream stream = new MemoryStream();
            using (NetworkBinaryWriter br = new NetworkBinaryWriter(stream))
            {
                br.Write(value);
            }

            return stream.ToArray();
        }

        public static byte[] doubleToBytes(double value)
        {
            MemoryStream stream = new MemoryStream();
            using (NetworkBinaryWriter br = new NetworkBinaryWriter(stream))
            {
                br.Write(value);
            }

            return stream.ToArray();
        }

        public static byte[] booleanToBytes(bool value)
        {
            MemoryStream stream = new MemoryStream();
            using (NetworkBinaryWriter br = new NetworkBinaryWriter(stream))
            {
                br.Write(value);
            }

            return stream.ToArray();
        }

        public static byte[] stringToBytes(String value)
        {
            UTF8Encoding utf8 = new UTF8Encoding();
            return utf8.GetBytes(value);
        }

        public static byte[] readStreamToByteArray(Stream stream)
        {
            byte[] all = new byte[0];
            int blockSize = 1024*64;
            byte[] block = new byte[blockSize];
            int totalSize = 0;
            while(true)
            {
                // Reads up to 64 KB at a time until Read returns 0 at end of stream; each chunk is
                // copied onto a new array, so a 100 KB stream produces a 64 KB array and then a
                // 100 KB one.
                int size = stream.Read(block,0,blockSize);
                if(size < 1)
                    break;
                totalSize += size;
                // Only the size bytes actually read are appended, since Read may fill less than
                // the whole block.
                all = appendArray(all,block,size);
            }

            return all;
        }

        public static string readStreamToString(Stream stream)
        {
            byte[] bytes = readStreamToByteArray(stream);
            UTF8Encoding utf8 = new UTF8Encoding();
            return utf8.GetString(bytes);
        }

        protected static byte[] appendArray(byte[] array, byte[] arrayToAppend, int lengthToAppend)
        {
            // Allocates a new array of the combined length, then copies the original followed by
            // the first lengthToAppend bytes of the second; both inputs are left unchanged.
            byte[] combined = new byte[array.Length + lengthToAppend];
            Array.Copy(array,combined,array.Length);
            Array.Copy(arrayToAppend, 0, combined, array.Length, lengthToAppend);
            return combined;
        }
    }
}
