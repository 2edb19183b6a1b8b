/*
 * Holds a 40-byte bitmap information header in a zero-filled array. Each field is exposed as a
 * property that reads or writes its bytes at a fixed offset through BitConverter, so values use
 * the machine's byte order. Data returns that same array, not a copy, so writes made through it
 * and through the properties see each other.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZenlaVo.Win32
{
    public class BitmapInfoHeader
    {

        /// <summary>
        /// Layout: Size at 0, Width at 4, Height at 8, Planes at 12 and BitCount at 14 (two bytes
        /// each), then Compression at 16, SizeImage at 20, XPelsPerMeter at 24, YPelsPerMeter at
        /// 28, ClrUsed at 32 and ClrImportant at 36, ending at byte 39.
        /// </summary>
        private byte[] data;

        public BitmapInfoHeader()
        {
            // Every field starts at zero, including Size, which is never filled in automatically.
            data = new byte[40];
        }

        /// <summary>
        /// A short setter writes exactly two bytes, so the neighbouring Planes and Compression
        /// fields are left untouched.
        /// </summary>
        public short BitCount
        {
            get
            {
                return BitConverter.ToInt16(data, 14);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 14);
            }
        }

        public int ClrImportant
        {
            get
            {
                return BitConverter.ToInt32(data, 36);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 36);
            }
        }

        public int ClrUsed
        {
            get
            {
                return BitConverter.ToInt32(data, 32);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 32);
            }
        }

        public int Compression
        {
            get
            {
                return BitConverter.ToInt32(data, 16);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 16);
            }
        }

        /// <summary>
        /// Returns the internal buffer itself; for example, writing bytes 4 to 7 of it changes
        /// Width.
        /// </summary>
        public byte[] Data
        {
            get { return data; }
        }


        public int Height
        {
            get
            {
                return BitConverter.ToInt32(data, 8);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 8);
            }
        }

        public short Planes
        {
            get
            {
                return BitConverter.ToInt16(data, 12);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 12);
            }
        }

        /// <summary>
        /// Reads and writes the first four bytes; it stays 0 until a caller assigns it.
        /// </summary>
        public int Size
        {
            get
            {
                return BitConverter.ToInt32(data, 0);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 0);
            }
        }

        public int SizeImage
        {
            get
            {
                return BitConverter.ToInt32(data, 20);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 20);
            }
        }

        public int Width
        {
            get
            {
                return BitConverter.ToInt32(data, 4);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 4);
            }
        }

        public int XPelsPerMeter
        {
            get
            {
                return BitConverter.ToInt32(data, 24);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 24);
            }
        }

        public int YPelsPerMeter
        {
            get
            {
                return BitConverter.ToInt32(data, 28);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(data, 28);
            }
        }
    }
}
