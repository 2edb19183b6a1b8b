/*
 * Wraps a 16-byte buffer laid out as the Win32 SYSTEMTIME structure: eight 16-bit fields, Year,
 * Month, DayOfWeek, Day, Hour, Minute, Second and Milliseconds.
 */
using System;

namespace ZenlaVo.Win32
{
    public class SystemTime
    {
        public SystemTime(byte[] bytes, int offset)
        {
            flatStruct = new byte[16];
            Buffer.BlockCopy(bytes, offset, flatStruct, 0, flatStruct.Length);
        }
        public byte[] ToByteArray()
        {
            return flatStruct;
        }
        private byte[] flatStruct;
    }
}
