/*
 * Decodes Base64 text from a MemoryStream into bytes in another MemoryStream. process() reads
 * input in 1024-byte chunks and maps each character to its 6-bit value, skipping characters
 * outside the alphabet such as newlines. It gathers four values at a time and writes three bytes
 * per group, or fewer when padding appears. A group may span two reads. processString and
 * processBytes wrap process() for instances built from a string and read the output stream
 * afterwards. Each instance owns one pass over its input stream.
 */
using System;
using System.Text;
using System.IO;

/**
 * Base64Decoder - class to decode streams and strings that have been encoded
 * with the Base64Encoder.
 */
namespace com.quararex.common.utils
{
    public class Base64Decoder
    {
        private static readonly int BUFFER_SIZE = 1024;
        private MemoryStream _inStream = null;
        private MemoryStream _outStream = null;
        /// <summary>
        /// True only for the single-string constructor; it gates processString and processBytes.
        /// </summary>
        bool stringp;

        /// <summary>
        /// get1, get2 and get3 rebuild the three output bytes from four 6-bit values at off: each
        /// takes the low bits of one value and the high bits of the next.
        /// </summary>
        int get1(byte[] buf, int off)
        {
            return ((buf[off] & 0x3f) << 2) |((buf[off + 1] & 0x30) >> 4);
        }

        int get2(byte[] buf, int off)
        {
            return ((buf[off + 1] & 0xf) << 4) | ((buf[off + 2] & 0x3c) >> 2);
        }

        int get3(byte[] buf, int off)
        {
            return ((buf[off + 2] & 0x3) << 6) | (buf[off + 3] & 0x3f);
        }

        /// <summary>
        /// Returns 0-63 for alphabet characters and 65 for the padding '='; -1 marks characters
        /// that process() ignores.
        /// </summary>
        int check(int ch)
        {
            if (ch >= 'A' && ch <= 'Z')
                return ch - 'A';
            else if (ch >= 'a' && ch <= 'z')
                return ch - 'a' + 26;
            else if (ch >= '0' && ch <= '9')
                return ch - '0' + 52;
            else
            {
                switch (ch)
                {
                    case '+':
                        return 62;
                    case '/':
                        return 63;
                    case '=':
                        return 65;
                    default:
                        return -1;
                }
            }
        }

        /**
	 * Decode method that accepts a input and output stream
	 * constructed from byte data.
	 */
        public void process()
        {
            byte[] inbuf = new byte[BUFFER_SIZE];
            byte[] tmpbuf = new byte[4];
            int nin = -1;
            int inoff = 0;
            int totoff = 0;
            int n;
            int t;
            int i;
            NetworkBinaryReader dis = new NetworkBinaryReader(_inStream);
            NetworkBinaryWriter dos = new NetworkBinaryWriter(_outStream);
            // inoff is never advanced, so each read refills the buffer from the start; partial
            // groups survive in tmpbuf and totoff.
            while ((nin = dis.Read(inbuf, inoff, BUFFER_SIZE - inoff)) > 0)
            {
                for (i = 0; i < nin; )
                {
                    while (i < nin && totoff < 4)
                    {
                        if ((t = check(inbuf[i++])) >= 0)
                            tmpbuf[totoff++] = (byte)t;
                    }
                    if (totoff == 4)
                    {
                        // Padding in the third slot means the group carries one byte, in the
                        // fourth slot two; decoding stops at the first padded group. Example:
                        // "TWE=" gives 19, 22, 4, 65, and get1 = 76|1 = 77 ('M'), get2 = 96|1 = 97
                        // ('a').
                        if (tmpbuf[2] == 65)
                        {
			    /* Only one byte of output */
                            dos.Write((byte)(get1(tmpbuf, 0)));
                            dos.Flush();
                            return;
                        }
                        else if (tmpbuf[3] == 65)
                        {
			    /* Two bytes of output */
                            dos.Write((byte)(get1(tmpbuf, 0)));
                            dos.Write((byte)(get2(tmpbuf, 0)));
                            dos.Flush();
                            return;
                        }
                        else
                        {
			    /* Three bytes of output */
                            dos.Write((byte)(get1(tmpbuf, 0)));
                            dos.Write((byte)(get2(tmpbuf, 0)));
                            dos.Write((byte)(get3(tmpbuf, 0)));
                        }
                        // Resets the group so the next four valid characters start a fresh triple.
                        totoff = 0;
                    }
                }
            }

            // Leftover values without a closing group mean the input length was not a multiple of
            // four valid characters.
            if (totoff != 0)
                throw new Exception("Invalid length.");
            dos.Flush();
        }
        /**
         * Process a string, returning result as a string
         */
        public String processString()
        {
            // Stream-built instances have no string input to pair with, so this call is refused.
            if (!stringp)
                throw new Exception(this.GetType().FullName + "[processString]invalid call (not a String)");
            
            try {
                process();
            } catch (IOException ioe) {
                //shouldn't happen
            }

            try
            {
                byte[] bachars = _outStream.ToArray();
                // ISO-8859-1 maps each byte 0-255 to the character with the same code, so the
                // bytes come back as characters one for one.
                Encoding enc = Encoding.GetEncoding("iso-8859-1");
                return enc.GetString(bachars);
            }
            catch (Exception )
            {
                throw new Exception(this.GetType().FullName + "[processString] Unable to convertproperly char to bytes");
            }
        }

        /**
         * Process a string, returning result as bytes
         */
        public byte[] processBytes()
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
            return _outStream.ToArray();
        }

        /**
         * Constructor for string.
         */
        public Base64Decoder(String input)
        {
            byte[] inBytes;
            try
            {
                Encoding enc = Encoding.GetEncoding("iso-8859-1");
                inBytes = enc.GetBytes(input);
            }
            catch (Exception )
            {
                throw new Exception(this.GetType().FullName + "[Constructor] Unable to convertproperly char to bytes");
            }

            this.stringp = true;
            this._inStream = new MemoryStream(inBytes);
            this._outStream = new MemoryStream();
        }
        /**
	 * Constructor for input and output stream.
	 */
        public Base64Decoder(MemoryStream inStream, MemoryStream outStream)
        {
            this._inStream = inStream;
            this._outStream = outStream;
            this.stringp = false;
        }

        /**
         * Constructor for String in and Stream out.
         */
        public Base64Decoder(String input, MemoryStream outStream)
        {
            byte[] inBytes;
            try
            {
                Encoding enc = Encoding.GetEncoding("iso-8859-1");
                inBytes = enc.GetBytes(input);
            }
            catch (Exception )
            {
                throw new Exception(this.GetType().FullName + "[Constructor] Unable to convertproperly char to bytes");
            }

            // stringp ends false here, so processString and processBytes reject this instance;
            // callers read outStream after process().
            this.stringp = true;
            this._inStream = new MemoryStream(inBytes);
            this._outStream = outStream;
            this.stringp = false;
        }
    }
}
