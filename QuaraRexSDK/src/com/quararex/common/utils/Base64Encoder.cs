/*
 * Encodes bytes from a MemoryStream into Base64 characters in another MemoryStream, breaking the
 * output into lines of 76 characters. process() reads up to 1024 bytes at a time and turns each
 * full 3-byte group into four 6-bit indices. Those indices are looked up in the encoding table. Up
 * to two leftover bytes are moved to the front of the buffer so the next read completes the group.
 * At the end of input, a final one- or two-byte remainder is padded with '='. The constructors
 * convert a string, byte array or stream into the input stream. processString runs process() and
 * returns the output as text.
 */
using System;
using System.Text;
using System.IO;

/**
 * Base64Encoder - class to encode streams and strings into Base64 encoded data. Binary streams of files are
 * encoded during form uploads into ASCII strings using this class.
 */

namespace com.quararex.common.utils
{
    public class Base64Encoder
    {
        private static readonly int BUFFER_SIZE = 1024;
        private MemoryStream _inStream;
        private MemoryStream _outStream;
        /// <summary>
        /// True when the encoder owns its output stream, which processString requires.
        /// </summary>
        bool stringp;

        public void process()
        {
            byte[] inbuf = new byte[BUFFER_SIZE];
            int nin = -1;
            int inoff = 0;
            int totoff = 0;
            int b;

            NetworkBinaryReader dis = new NetworkBinaryReader(_inStream);
            NetworkBinaryWriter dos = new NetworkBinaryWriter(_outStream);

            // Each read appends after any carried-over bytes at inoff, so a group split across
            // reads is still encoded in order.
            while ((nin = dis.Read(inbuf, inoff, BUFFER_SIZE - inoff)) > 0)
            {
                // Fewer than three bytes in total cannot form a group, so they accumulate in the
                // buffer until the next read.
                if ((nin + inoff) >= 3)
                {
                    nin = nin + inoff;
                    inoff = 0;
                    // Example: "Man" (77, 97, 110) gives indices 19, 22, 5 and 46, which encode as
                    // "TWFu".
                    for (; (inoff + 3) <= nin; inoff += 3)
                    {
                        int[] tmpbuf = new int[4];
                        tmpbuf[0] = get1(inbuf, inoff);
                        tmpbuf[1] = get2(inbuf, inoff);
                        tmpbuf[2] = get3(inbuf, inoff);
                        tmpbuf[3] = get4(inbuf, inoff);
                        // totoff counts characters on the current line. Full groups add 4, so
                        // after 19 groups it reaches 76, and the next group begins with '\n' and
                        // resets it to 4. Cases 73 to 75 would split a group so the break falls
                        // after the 76th character.
                        switch (totoff)
                        {
                            case 73: /* 'I' */
                                dos.Write(encoding[tmpbuf[0]]);
                                dos.Write(encoding[tmpbuf[1]]);
                                dos.Write(encoding[tmpbuf[2]]);
                                dos.Write('\n');
                                dos.Write(encoding[tmpbuf[3]]);
                                totoff = 1;
                                break;

                            case 74: /* 'J' */
                                dos.Write(encoding[tmpbuf[0]]);
                                dos.Write(encoding[tmpbuf[1]]);
                                dos.Write('\n');
                                dos.Write(encoding[tmpbuf[2]]);
                                dos.Write(encoding[tmpbuf[3]]);
                                totoff = 2;
                                break;

                            case 75: /* 'K' */
                                dos.Write(encoding[tmpbuf[0]]);
                                dos.Write('\n');
                                dos.Write(encoding[tmpbuf[1]]);
                                dos.Write(encoding[tmpbuf[2]]);
                                dos.Write(encoding[tmpbuf[3]]);
                                totoff = 3;
                                break;

                            case 76: /* 'L' */
                                dos.Write('\n');
                                dos.Write(encoding[tmpbuf[0]]);
                                dos.Write(encoding[tmpbuf[1]]);
                                dos.Write(encoding[tmpbuf[2]]);
                                dos.Write(encoding[tmpbuf[3]]);
                                totoff = 4;
                                break;

                            default:
                                dos.Write(encoding[tmpbuf[0]]);
                                dos.Write(encoding[tmpbuf[1]]);
                                dos.Write(encoding[tmpbuf[2]]);
                                dos.Write(encoding[tmpbuf[3]]);
                                totoff += 4;
                                break;
                        }
                    }

                    // Copies the 0-2 unconsumed bytes to the front and zero-fills the rest, so the
                    // final padding math reads zeros for missing bytes.
                    for (b = 0; b < 3; b++)
                        inbuf[b] = (b < (nin - inoff)) ? inbuf[(inoff + b)] : (byte)0;

                    // inoff now holds the count of carried-over bytes and serves as the offset for
                    // the next read.
                    inoff = nin - inoff;
                }
                else
                {
                    // Keeps accumulating short reads, e.g. 1 byte then 1 byte leaves inoff at 2.
                    inoff += nin;
                }
            }

            // inoff is the final remainder: 0 needs nothing more, while 1 or 2 leftover bytes get
            // a padded group.
            switch (inoff)
            {
                case 0:
                    return;
                // One byte fills 8 of 12 bits in two characters, and "==" completes the quartet;
                // e.g. "M" gives "TQ==".
                case 1:
                    dos.Write(encoding[get1(inbuf, 0)]);
                    dos.Write(encoding[get2(inbuf, 0)]);
                    dos.Write('=');
                    dos.Write('=');
                    break;
                // Two bytes fill 16 of 18 bits in three characters plus one '='; e.g. "Ma" gives
                // "TWE=".
                case 2:
                    dos.Write(encoding[get1(inbuf, 0)]);
                    dos.Write(encoding[get2(inbuf, 0)]);
                    dos.Write(encoding[get3(inbuf, 0)]);
                    dos.Write('=');
                    break;
            }
        }
        /*
         * Process method that accepts a input and output stream
         * constructed from strings.
         */
        public String processString()
        {
            if (!stringp)
                throw new Exception(this.GetType().FullName + "[processString]invalid call (not a String)");

            try
            {
                process();
            }
            catch (IOException ioe)
            {
                //shouldn't happen
            }

            // Output holds only table characters and '\n', so ISO-8859-1 turns it into text byte
            // for byte.
            byte[] ba = _outStream.ToArray();
            Encoding enc = Encoding.GetEncoding("iso-8859-1");
            return enc.GetString(ba);
        }

        /*
         * Constructor for string with default encoding (iso-8859-1).
         */
        public Base64Encoder(String input)
        {
            byte[] inBytes;
            try
            {
                Encoding enc = Encoding.GetEncoding("iso-8859-1");
                inBytes = enc.GetBytes(input);
            }
            catch (Exception )
            {
                throw new Exception(this.GetType().FullName + "[Constructor] Unable to convert properly char to bytes");
            }

            stringp = true;
            this._inStream = new MemoryStream(inBytes);
            this._outStream = new MemoryStream();
        }

        /*
         * Constructor for string with encoding specified by caller.
         */
        public Base64Encoder(String input, String charset)
        {
            byte[] inBytes;
            try
            {
                Encoding enc;
                // An empty or null charset falls back to ISO-8859-1, the same as the
                // single-argument constructor.
                if (String.IsNullOrEmpty(charset))
                {
                    enc = Encoding.GetEncoding("iso-8859-1");
                }
                else
                {
                    enc = Encoding.GetEncoding(charset);
                }
                inBytes = enc.GetBytes(input);
            }
            catch (Exception )
            {
                throw new Exception(this.GetType().FullName + "[Constructor] Unable to convert properly char to bytes");
            }
            
            stringp = true;
            this._inStream = new MemoryStream(inBytes);
            this._outStream = new MemoryStream();
        }

        /*
         * Constructor for bytes.
         */
        public Base64Encoder(byte[] bytes)
        {
            // Marked as string-capable so processString can return the Base64 text of raw bytes.
            stringp = true;
            this._inStream = new MemoryStream(bytes);
            this._outStream = new MemoryStream();
        }

        /*
         * Constructor for input and output stream.
         */
        public Base64Encoder(MemoryStream inStream, MemoryStream outStream)
        {
            this._inStream = inStream;
            this._outStream = outStream;
            stringp = false;
        }

        /// <summary>
        /// Owns a fresh output stream, so processString can be used here too.
        /// </summary>
        public Base64Encoder(MemoryStream inStream)
        {
            this._inStream = inStream;
            this._outStream = new MemoryStream();
            stringp = true;
        }

        /// <summary>
        /// get1 to get4 split the three bytes at off into four 6-bit values: top 6 bits of byte 0,
        /// then 2+4, then 4+2, then low 6 bits of byte 2.
        /// </summary>
        int get1(byte[] buf, int off)
        {
            return (buf[off] & 0xfc) >> 2;
        }

        int get2(byte[] buf, int off)
        {
            return ((buf[off] & 0x3) << 4) | ((buf[(off + 1)] & 0xf0) >> 4);
        }

        int get3(byte[] buf, int off)
        {
            return ((buf[(off + 1)] & 0xf) << 2) | ((buf[(off + 2)] & 0xc0) >> 6);
        }

        int get4(byte[] buf, int off)
        {
            return buf[(off + 2)] & 0x3f;
        }

        /// <summary>
        /// Index 0-63 maps each 6-bit value to its Base64 character; the extra '=' entry at index
        /// 64 is the padding character.
        /// </summary>
        static byte[] encoding =  {
	    (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F', (byte)'G',
	    (byte)'H', (byte)'I', (byte)'J', (byte)'K', (byte)'L', (byte)'M', (byte)'N',
	    (byte)'O', (byte)'P', (byte)'Q', (byte)'R', (byte)'S', (byte)'T', (byte)'U',
	    (byte)'V', (byte)'W', (byte)'X', (byte)'Y', (byte)'Z', (byte)'a', (byte)'b',
	    (byte)'c', (byte)'d', (byte)'e', (byte)'f', (byte)'g', (byte)'h', (byte)'i',
	    (byte)'j', (byte)'k', (byte)'l', (byte)'m', (byte)'n', (byte)'o', (byte)'p',
	    (byte)'q', (byte)'r', (byte)'s', (byte)'t', (byte)'u', (byte)'v', (byte)'w',
	    (byte)'x', (byte)'y', (byte)'z', (byte)'0', (byte)'1', (byte)'2', (byte)'3',
	    (byte)'4', (byte)'5', (byte)'6', (byte)'7', (byte)'8', (byte)'9', (byte)'+',
	    (byte)'/', (byte)'='
	};
    }
}
