/*
 * Wraps a 172-byte buffer laid out as the Win32 TIME_ZONE_INFORMATION structure and reads and
 * writes its fields in place at fixed offsets. Numbers go through BitConverter, dates go through
 * SystemTime, and names are stored as UTF-16 text of at most 32 characters. ToByteArray and the
 * implicit byte[] conversion return the same buffer array, so later property sets change what the
 * caller holds. DisplayName is kept apart and is not part of the buffer.
 */
using System;
using System.Text;

namespace ZenlaVo.Win32
{
    public class TimeZoneInformation
    {
        public TimeZoneInformation() : this(new byte[172])
        {
        }
        public TimeZoneInformation(byte[] bytes)
            : this(bytes, 0)
        {
        }
        public TimeZoneInformation(byte[] bytes, int offset)
        {
            flatStruct = new byte[172];
            // Copies exactly 172 bytes from offset into a new array, so the source must hold at
            // least that many bytes past offset.
            Buffer.BlockCopy(bytes, offset, flatStruct, 0, flatStruct.Length);
        }
        
        public static implicit operator byte[](TimeZoneInformation tzi)
        {
            return tzi.ToByteArray();
        }

        public byte[] ToByteArray()
        {
            return flatStruct;
        }
        public override string ToString()
        {
            return DisplayName;
        }
        public int Bias
        {
            get { return BitConverter.ToInt32(flatStruct, biasOffset); }
            set
            {
                byte[] bytes = BitConverter.GetBytes(value);
                Buffer.BlockCopy(bytes, 0, flatStruct, biasOffset, 4);
            }
        }
        public int DaylightBias
        {
            get { return BitConverter.ToInt32(flatStruct, daylightBiasOffset); }
            set
            {
                byte[] bytes = BitConverter.GetBytes(value);
                Buffer.BlockCopy(bytes, 0, flatStruct, daylightBiasOffset, 4);
            }
        }
        public SystemTime DaylightDate
        {
            // Builds a SystemTime from the 16 bytes at this offset; the setter copies a value's 16
            // bytes back into the same place.
            get { return new SystemTime(flatStruct, daylightDateOffset); }
            set
            {
                byte[] bytes = value.ToByteArray();
                Buffer.BlockCopy(bytes, 0, flatStruct, daylightDateOffset, 16);
            }
        }
        public string DaylightName
        {
            get
            {
                // ASCIIEncoding.Unicode is the inherited Encoding.Unicode, so the 64 bytes decode
                // as UTF-16. The name ends at the first null character, or fills all 32 characters
                // if there is none.
                string s = System.Text.ASCIIEncoding.Unicode.GetString(flatStruct, daylightNameOffset, daylightNameLengthBytes);
                int end = s.IndexOf('\0');
                return end < 0 ? s : s.Substring(0, end);
            }
            set
            {
                // Trailing nulls are dropped, and text longer than 32 characters is cut to its
                // first 64 bytes.
                value = value.TrimEnd('\0');
                byte[] bytes2 = System.Text.ASCIIEncoding.Unicode.GetBytes(value);
                Array.Clear(flatStruct, daylightNameOffset, daylightNameLengthBytes);
                Buffer.BlockCopy(bytes2, 0, flatStruct, daylightNameOffset, Math.Min(bytes2.Length, daylightNameLengthBytes));
            }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public int StandardBias
        {
            get { return BitConverter.ToInt32(flatStruct, standardBiasOffset); }
            set
            {
                byte[] bytes = BitConverter.GetBytes(value);
                Buffer.BlockCopy(bytes, 0, flatStruct, standardBiasOffset, 4);
            }
        }
        public SystemTime StandardDate
        {
            get { return new SystemTime(flatStruct, standardDateOffset); }
            set
            {
                byte[] bytes = value.ToByteArray();
                Buffer.BlockCopy(bytes, 0, flatStruct, standardDateOffset, 16);
            }
        }
        public string StandardName
        {
            get
            {
                string s = System.Text.ASCIIEncoding.Unicode.GetString(flatStruct, standardNameOffset, standardNameLengthBytes);
                int end = s.IndexOf('\0');
                return end < 0 ? s : s.Substring(0, end);
            }
            set
            {
                byte[] bytes2 = System.Text.ASCIIEncoding.Unicode.GetBytes(value);
                Array.Clear(flatStruct, standardNameOffset, standardNameLengthBytes);
                Buffer.BlockCopy(bytes2, 0, flatStruct, standardNameOffset, Math.Min(bytes2.Length, standardNameLengthBytes));
            }
        }

        /// <summary>
        /// The offsets follow the structure's field order: a 4-byte Bias, a 32-character
        /// StandardName, a 16-byte StandardDate and a 4-byte StandardBias. The same three fields
        /// follow for daylight time, ending at byte 172.
        /// </summary>
        private const int biasOffset = 0;
        private const int standardNameOffset = 4;
        private const int standardDateOffset = 68;
        private const int standardBiasOffset = 84;
        private const int standardNameLengthBytes = 64;
        private const int daylightNameOffset = 88;
        private const int daylightDateOffset = 152;
        private const int daylightBiasOffset = 168;
        private const int daylightNameLengthBytes = 64;
        /// <summary>
        /// This field is not stored in the buffer; ToString returns it, and it is null until set.
        /// </summary>
        private string displayName;
        private byte[] flatStruct;
    }
}
