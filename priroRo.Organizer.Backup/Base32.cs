/*
 * Converts between bytes and text with a custom 32-character alphabet, five bits per character,
 * taking the least significant bits of each byte first. FromBase32String undoes ToBase32String.
 */
using System;
using System.Text;
using System.ComponentModel;

[Localizable(false)]
public sealed class Base32
{
    public static string ToBase32String(byte[] bytes)
    {
        StringBuilder sb = new StringBuilder();
        byte index;
        // hi - 5 is the bit offset of the next 5-bit group in the current byte; when hi is above 8
        // the group spills into the next byte.
        int hi = 5;
        int currentByte = 0;

        // Example: the byte 0xFF gives index 31 from its low five bits, then index 7 from its top
        // three bits. An empty array gives an empty string.
        while (currentByte < bytes.Length)
        {
            if (hi > 8)
            {
                index = (byte)(bytes[currentByte++] >> (hi - 5));
                if (currentByte != bytes.Length)
                    index = (byte)(((byte)(bytes[currentByte] << (16 - hi)) >> 3) | index);

                hi -= 3;
            }
            else if (hi == 8)
            {
                index = (byte)(bytes[currentByte++] >> 3);
                hi -= 3;
            }
            else
            {
                index = (byte)(((byte)(bytes[currentByte] << (8 - hi)) >> 3));
                hi += 5;
            }

            sb.Append(ValidChars[index]);
        }

        return sb.ToString();
    }

    public static byte[] FromBase32String(string str)
    {
        int numBytes = str.Length * 5 / 8;
        byte[] bytes = new Byte[numBytes];

        // all UPPERCASE chars
        str = str.ToUpper();

        if (str.Length < 2)
            return bytes;
        if (str.Length < 3)
        {
            bytes[0] = (byte)(ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5);
            return bytes;
        }

        // Decoding those same two indices gives 31 | 7 << 5 = 255. Bits left over past the last
        // whole byte are dropped.
        int buff = ValidChars.IndexOf(str[0]) | ValidChars.IndexOf(str[1]) << 5;
        int next = 2;
        int bitsLeft = 10;
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = (byte)buff;
            buff >>= 8;
            bitsLeft -= 8;
            for (; bitsLeft < 8 && next < str.Length; bitsLeft += 5)
                buff |= ValidChars.IndexOf(str[next++]) << bitsLeft;
        }

        return bytes;
    }

    private static string ValidChars = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";
}
