using System;

namespace Torpeedo.Net
{
    /// <summary>
    /// The client protocol's numbers: base-64 (two characters from char 64 up, most significant
    /// first) and VL64 (a first character holding the sign, the byte count and two bits, then six
    /// bits a character).
    /// </summary>
    public static class Encoding
    {
        public static int decodeB64(string Value)
        {
            int Result = 0;
            foreach (char c in Value)
                Result = Result * 64 + (c - 64);
            return Result;
        }

        public static string encodeVL64(int Value)
        {
            char[] Bytes = new char[6];
            int Count = 1;
            int Negative = Value < 0 ? 4 : 0;
            long Rest = Math.Abs((long)Value);
            Bytes[0] = (char)(64 + (Rest & 3));
            for (Rest >>= 2; Rest != 0; Rest >>= 6)
                Bytes[Count++] = (char)(64 + (Rest & 63));
            Bytes[0] = (char)(Bytes[0] | Count << 3 | Negative);
            return new string(Bytes, 0, Count);
        }

        /// <summary>
        /// Reads the first VL64 number of the text; what follows it is ignored.
        /// </summary>
        public static int decodeVL64(string Value)
        {
            int Count = (Value[0] >> 3) & 7;
            int Result = Value[0] & 3;
            for (int i = 1, Shift = 2; i < Count; i++, Shift += 6)
                Result |= (Value[i] & 63) << Shift;
            return (Value[0] & 4) == 4 ? -Result : Result;
        }
    }
}
