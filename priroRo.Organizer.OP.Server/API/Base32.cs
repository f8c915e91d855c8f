/*
 * Converts between bytes and a 32-character alphabet at five bits per character, filling each
 * character from the low bits of a byte first; a character's position in ValidChars is its 5-bit
 * value.
 */
using System;
using System.Linq;
using System.Text;

namespace priroRo.Organizer.OP.Server.API {
	public sealed class Base32 {
        private static string ValidChars = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";

        public static string ToBase32String(byte[] bytes) {
            StringBuilder sb = new StringBuilder();
            byte index;
            // hi is the bit position, counted from the low end of the current byte, where the next
            // 5-bit group ends; above 8 the group spills into the next byte. For the single byte
            // 0xFF: hi=5 takes the low five bits (31), hi=10 takes the top three (7), there is no
            // next byte, and two characters result.
            int hi = 5;
            int currentByte = 0;

            while (currentByte < bytes.Length) {
                if (hi > 8) {
                    index = (byte)(bytes[currentByte++] >> (hi - 5));
                    if (currentByte != bytes.Length) {
                        index = (byte)((byte)(bytes[currentByte] << (16 - hi)) >> 3 | index);
                    }

                    hi -= 3;
                } else if (hi == 8) {
                    index = (byte)(bytes[currentByte++] >> 3);
                    hi -= 3;
                } else {
                    index = (byte)((byte)(bytes[currentByte] << (8 - hi)) >> 3);
                    hi += 5;
                }

                sb.Append(ValidChars[index]);
            }

            return sb.ToString();
        }

        public static byte[] FromBase32String(string str) {
            byte[] buffer = new byte[str.Length * 5 / 8];
            str = str.ToUpper();

            if (str.Length < 3) {
                buffer[0] = (byte)(ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5);
                return buffer;
            }

            int x = ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5;
            int validCharDataIndex;
            // bitIndex counts the bits waiting in x; each output byte takes the low eight, then
            // characters are added five bits higher until eight or more wait again. The characters
            // for 31 and 7 give 31 | 7<<5 = 255, restoring 0xFF.
            int bitIndex = 10;

            validCharDataIndex = 2;
            for (int i = 0; i < buffer.Length; i++) {
                buffer[i] = (byte)x;
                x >>= 8;
                bitIndex -= 8;
                for (; bitIndex < 8 && validCharDataIndex < str.Length; bitIndex += 5) {
                    x |= ValidChars.IndexOf(str[validCharDataIndex++]) << bitIndex;
                }
            }

            return buffer;
        }
    }
}
