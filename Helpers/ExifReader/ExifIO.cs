/*
 * Reads fixed-size numbers from a byte array at a given offset in a byte order the caller chooses,
 * since the data may be stored either way. Every method compares the requested order with the
 * machine's own order. When they match, BitConverter reads the bytes in place. When they differ,
 * the bytes are copied into a new array in reverse order and read from index zero. Callers must
 * keep offset plus the value's size within the array.
 */
using System;

namespace MitaNex.Mobile.Helpers.ExifReader
{
    public static class ExifIO
    {

        public static short ReadShort(byte[] Data, int offset, bool littleEndian)
        {
            // The two sides of this test cover a match in either order. For example, big-endian
            // bytes 0x01 0x02 read on a little-endian machine take the else branch, are reversed
            // to 0x02 0x01, and are read as 258.
            if (((littleEndian) && (BitConverter.IsLittleEndian))
                || ((!littleEndian) && (!BitConverter.IsLittleEndian)))
                return BitConverter.ToInt16(Data, offset);
            else
                return BitConverter.ToInt16(new byte[2] { Data[offset + 1], Data[offset] }, 0);
        }


        public static ushort ReadUShort(byte[] Data, int offset, bool littleEndian)
        {
            if (((littleEndian) && (BitConverter.IsLittleEndian))
                || ((!littleEndian) && (!BitConverter.IsLittleEndian)))
                return BitConverter.ToUInt16(Data, offset);
            else
                return BitConverter.ToUInt16(new byte[2] { Data[offset + 1], Data[offset] }, 0);
        }

        public static int ReadInt(byte[] Data, int offset, bool littleEndian)
        {
            if (((littleEndian) && (BitConverter.IsLittleEndian))
                || ((!littleEndian) && (!BitConverter.IsLittleEndian)))
                return BitConverter.ToInt32(Data, offset);
            else
                return BitConverter.ToInt32(new byte[4] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset]}, 0);
        }

        public static uint ReadUInt(byte[] Data, int offset, bool littleEndian)
        {
            if (((littleEndian) && (BitConverter.IsLittleEndian))
                || ((!littleEndian) && (!BitConverter.IsLittleEndian)))
                return BitConverter.ToUInt32(Data, offset);
            else
                return BitConverter.ToUInt32(new byte[4] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] }, 0);
        }

        public static float ReadSingle(byte[] Data, int offset, bool littleEndian)
        {
            if (((littleEndian) && (BitConverter.IsLittleEndian))
                || ((!littleEndian) && (!BitConverter.IsLittleEndian)))
                return BitConverter.ToSingle(Data, offset);
            else
                return BitConverter.ToSingle(new byte[4] { Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset] }, 0);
        }

        public static double ReadDouble(byte[] Data, int offset, bool littleEndian)
        {
            if (((littleEndian) && (BitConverter.IsLittleEndian))
                || ((!littleEndian) && (!BitConverter.IsLittleEndian)))
                return BitConverter.ToDouble(Data, offset);
            else
                return BitConverter.ToDouble(new byte[8] { Data[offset + 7], Data[offset + 6], Data[offset + 5], Data[offset + 4],
                                                           Data[offset + 3], Data[offset + 2], Data[offset + 1], Data[offset]}, 0);
        }
    }
}
