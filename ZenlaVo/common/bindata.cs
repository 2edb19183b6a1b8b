namespace ZenlaVo.common
{
    using ZenlaVo.Core;
    using System;
    using System.IO;
    using System.Text;

    public class bindata
    {
        public static string ByteToHex(byte num)
        {
            byte nb = (byte) (((float) num) / 16f);
            byte num2 = (byte) (num - ((short) (nb * 0x10)));
            return (NibbleToHex(nb) + NibbleToHex(num2));
        }

        public static string IntToHex(ushort num)
        {
            byte num2 = (byte) (((float) num) / 256f);
            byte num3 = (byte) (num - ((ushort) (num2 * 0x100)));
            return (ByteToHex(num2) + ByteToHex(num3));
        }

        public static void LogBufferInHex(byte[] buf, int length)
        {
            ushort index = 0;
            ushort num2 = 0;
            string note = IntToHex(index) + " ";
            while (index < length)
            {
                note = note + "0x" + ByteToHex(buf[index]) + ", ";
                index = (ushort) (index + 1);
                num2 = (ushort) (num2 + 1);
                if (num2 == 0x10)
                {
                    num2 = 0;
                    ConfigParser.Instance.Log(note);
                    note = IntToHex(index) + " ";
                }
            }
            if (note.Length > 5)
            {
                ConfigParser.Instance.Log(note);
            }
        }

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

        public static ushort ReadRWord(MemoryStream pck)
        {
            byte num = (byte) pck.ReadByte();
            byte num2 = (byte) pck.ReadByte();
            return (ushort) ((num2 * 0x100) + num);
        }

        public static string ReadString(MemoryStream pck)
        {
            byte num2 = (byte) pck.ReadByte();
            byte[] buffer = new byte[num2];
            pck.Read(buffer, 0, num2);
            return Encoding.ASCII.GetString(buffer, 0, num2);
        }

        public static string ReadWNTS(MemoryStream pck)
        {
            ushort num = ReadRWord(pck);
            string str = "";
            if (num > 1)
            {
                byte[] bytes = new byte[num - 1];
                pck.Read(bytes, 0, num - 1);
                byte[] dst = Encoding.Convert(Encoding.GetEncoding(ConfigParser.Instance.settings_codepage), Encoding.Unicode, bytes);
                str = Encoding.Unicode.GetString(dst, 0, dst.Length);
            }
            pck.Seek(1L, SeekOrigin.Current);
            return str;
        }

        public static ushort ReadWord(MemoryStream pck)
        {
            byte num = (byte) pck.ReadByte();
            byte num2 = (byte) pck.ReadByte();
            return (ushort) ((num * 0x100) + num2);
        }

        public static string ReadWString(MemoryStream pck)
        {
            ushort num = ReadWord(pck);
            byte[] dst = new byte[num];
            pck.Read(dst, 0, num);
            byte[] bytes = Encoding.Convert(Encoding.UTF8, Encoding.Unicode, dst);
            return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
        }

        public static void WriteDWord(MemoryStream pck, long Value)
        {
            ushort num = (ushort) (Value / 0x10000L);
            ushort num2 = (ushort) (Value - (num * 0x10000));
            WriteWord(pck, num);
            WriteWord(pck, num2);
        }

        public static void WriteDWord(MemoryStream pck, uint Value)
        {
            ushort num = (ushort) (Value / 0x10000u);
            ushort num2 = (ushort) (Value - (num * 0x10000));
            WriteWord(pck, num);
            WriteWord(pck, num2);
        }

        public static void WriteRDWord(MemoryStream pck, uint Value)
        {
            ushort num = (ushort) (Value / 0x10000u);
            ushort num2 = (ushort) (Value - (num * 0x10000));
            WriteRWord(pck, num2);
            WriteRWord(pck, num);
        }

        public static void WriteRWord(MemoryStream pck, ushort Value)
        {
            byte num = (byte) (((float) Value) / 256f);
            byte num2 = (byte) (Value - ((ushort) (num * 0x100)));
            byte[] buffer = new byte[2];
            buffer[1] = num;
            buffer[0] = num2;
            pck.Write(buffer, 0, 2);
        }

        public static void WriteString(MemoryStream pck, string Value)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(Value);
            pck.WriteByte((byte) Value.Length);
            pck.Write(bytes, 0, bytes.Length);
        }

        public static void WriteWord(MemoryStream pck, ushort Value)
        {
            byte num = (byte) (((float) Value) / 256f);
            byte num2 = (byte) (Value - ((ushort) (num * 0x100)));
            byte[] buffer = new byte[] { num, num2 };
            pck.Write(buffer, 0, 2);
        }
    }
}
