/*
 * Helpers for building and parsing binary packets in a MemoryStream and for hex-dumping bytes to
 * the debug log. WriteWord and WriteDWord write 16- and 32-bit values big-endian, the R variants
 * write little-endian, and strings carry a length prefix. Reads do not check for the end of the
 * stream: ReadByte's -1 becomes 0xFF, and short Read calls leave zero bytes in the buffer.
 */
namespace ZenlaVo.common
{
    using ZenlaVo.Core;
    using System;
    using System.IO;
    using System.Text;

    public class bindata
    {
        /// <summary>
        /// For example, 0xAB splits into 10 and 11 and becomes "AB"; small values keep a leading
        /// zero, so 0x05 gives "05".
        /// </summary>
        public static string ByteToHex(byte num)
        {
            byte high = (byte) (num / 0x10);
            byte low = (byte) (num - high * 0x10);
            return NibbleToHex(high) + NibbleToHex(low);
        }

        /// <summary>
        /// Four hex digits, high byte first: 0x1234 gives "1234".
        /// </summary>
        public static string IntToHex(ushort num)
        {
            byte high = (byte) (num / 0x100);
            byte low = (byte) (num - high * 0x100);
            return ByteToHex(high) + ByteToHex(low);
        }

        /// <summary>
        /// Logs 16 bytes per line, each line starting with the 4-digit hex offset of its first
        /// byte, as in "0010 0x41, 0x42, ". A final partial line is logged only if it is longer
        /// than its 5-character offset prefix, that is, if it holds at least one byte.
        /// </summary>
        public static void LogBufferInHex(byte[] buf, int length)
        {
            ushort index = 0;
            ushort column = 0;
            string note = IntToHex(index) + " ";
            while (index < length)
            {
                note = note + "0x" + ByteToHex(buf[index]) + ", ";
                index++;
                column++;
                if (column == 0x10)
                {
                    column = 0;
                    ConfigParser.Instance.Log(note);
                    note = IntToHex(index) + " ";
                }
            }
            if (note.Length > 5)
            {
                ConfigParser.Instance.Log(note);
            }
        }

        /// <summary>
        /// Returns "" for values above 15; ByteToHex only ever passes 0 to 15.
        /// </summary>
        public static string NibbleToHex(byte nb)
        {
            if (nb < 10)
            {
                return nb.ToString();
            }
            if (nb == 10)
            {
                return "A";
            }
            if (nb == 11)
            {
                return "B";
            }
            if (nb == 12)
            {
                return "C";
            }
            if (nb == 13)
            {
                return "D";
            }
            if (nb == 14)
            {
                return "E";
            }
            if (nb == 15)
            {
                return "F";
            }
            return "";
        }

        /// <summary>
        /// Little-endian: the bytes 0x34, 0x12 give 0x1234.
        /// </summary>
        public static ushort ReadRWord(MemoryStream pck)
        {
            byte low = (byte) pck.ReadByte();
            byte high = (byte) pck.ReadByte();
            return (ushort) (high * 0x100 + low);
        }

        /// <summary>
        /// One length byte (0–255), then that many ASCII bytes.
        /// </summary>
        public static string ReadString(MemoryStream pck)
        {
            byte length = (byte) pck.ReadByte();
            byte[] buffer = new byte[length];
            pck.Read(buffer, 0, length);
            return Encoding.ASCII.GetString(buffer, 0, length);
        }

        /// <summary>
        /// The little-endian length counts a trailing terminator byte. For length 4, three text
        /// bytes are read and decoded with the configured code page, then the terminator is
        /// skipped. Lengths 0 and 1 return "" but still skip one byte.
        /// </summary>
        public static string ReadWNTS(MemoryStream pck)
        {
            ushort length = ReadRWord(pck);
            string str = "";
            if (length > 1)
            {
                byte[] bytes = new byte[length - 1];
                pck.Read(bytes, 0, length - 1);
                byte[] dst = Encoding.Convert(Encoding.GetEncoding(ConfigParser.Instance.settings_codepage), Encoding.Unicode, bytes);
                str = Encoding.Unicode.GetString(dst, 0, dst.Length);
            }
            pck.Seek(1L, SeekOrigin.Current);
            return str;
        }

        /// <summary>
        /// Big-endian: the bytes 0x12, 0x34 give 0x1234.
        /// </summary>
        public static ushort ReadWord(MemoryStream pck)
        {
            byte high = (byte) pck.ReadByte();
            byte low = (byte) pck.ReadByte();
            return (ushort) (high * 0x100 + low);
        }

        /// <summary>
        /// A big-endian length, then that many UTF-8 bytes.
        /// </summary>
        public static string ReadWString(MemoryStream pck)
        {
            ushort length = ReadWord(pck);
            byte[] dst = new byte[length];
            pck.Read(dst, 0, length);
            byte[] bytes = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, dst);
            return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Splits the value into high and low 16-bit halves, each written big-endian, so 0x12345678
        /// gives 12 34 56 78; any bits above 32 are lost in the ushort cast.
        /// </summary>
        public static void WriteDWord(MemoryStream pck, long Value)
        {
            ushort high = (ushort) (Value / 0x10000L);
            ushort low = (ushort) (Value - high * 0x10000);
            WriteWord(pck, high);
            WriteWord(pck, low);
        }

        public static void WriteDWord(MemoryStream pck, uint Value)
        {
            ushort high = (ushort) (Value / 0x10000u);
            ushort low = (ushort) (Value - high * 0x10000);
            WriteWord(pck, high);
            WriteWord(pck, low);
        }

        /// <summary>
        /// Low half first, each half little-endian: 0x12345678 gives 78 56 34 12.
        /// </summary>
        public static void WriteRDWord(MemoryStream pck, uint Value)
        {
            ushort high = (ushort) (Value / 0x10000u);
            ushort low = (ushort) (Value - high * 0x10000);
            WriteRWord(pck, low);
            WriteRWord(pck, high);
        }

        /// <summary>
        /// Low byte first: 0x1234 gives 34 12.
        /// </summary>
        public static void WriteRWord(MemoryStream pck, ushort Value)
        {
            byte high = (byte) (Value / 0x100);
            byte low = (byte) (Value - high * 0x100);
            byte[] buffer = new byte[2];
            buffer[1] = high;
            buffer[0] = low;
            pck.Write(buffer, 0, 2);
        }

        public static void WriteString(MemoryStream pck, string Value)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(Value);
            // The prefix is the character count cast to a byte, so a length over 255 wraps modulo
            // 256.
            pck.WriteByte((byte) Value.Length);
            pck.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// High byte first: 0x1234 gives 12 34.
        /// </summary>
        public static void WriteWord(MemoryStream pck, ushort Value)
        {
            byte high = (byte) (Value / 0x100);
            byte low = (byte) (Value - high * 0x100);
            byte[] buffer = new byte[] { high, low };
            pck.Write(buffer, 0, 2);
        }
    }
}
