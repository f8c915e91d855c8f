using System;
using System.Text;
/// <summary>
/// Packs bytes into 5-bit symbols, least significant bits first, so n bytes give ceil(8n/5)
/// characters and the decoder below reverses the same bit order.
/// </summary>
[System.ComponentModel.Localizable(false)]
public sealed class Base32
{
    /// <summary>
    /// The set of characters that are valid in Base32.
    /// This is an ordered list, where the character's value
    /// is its position.
    /// </summary>
    private static string ValidChars = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";

    ///<summary>
    /// Encode an array of bytes into char array.
    ///</summary>
    public static string ToBase32String(byte[] bytes)
    {
        StringBuilder sb = new StringBuilder();
        byte index;
        // hi is the bit position just past the next 5-bit group within the current byte; a value
        // above 8 means the group spans into the following byte.
        int hi = 5;
        int currentByte = 0;

        while (currentByte < bytes.Length)
        {
            if (hi > 8)
            {
                // The high bits of the current byte form the low part of the symbol; the next
                // byte, if present, supplies the rest in bits 3-4 and up.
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
                // Shifting left then right as a byte keeps only the bits below hi. For the first
                // byte (hi = 5) this is its low 5 bits; the next pass takes its top 3 bits plus 2
                // bits of the following byte.
                index = (byte)((byte)(bytes[currentByte] << (8 - hi)) >> 3);
                hi += 5;
            }

            sb.Append(ValidChars[index]);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Decode a 8 bit bye array from a 5 bit per char base32 string.
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static byte[] FromBase32String(string str)
    {
        // Trailing bits that do not fill a whole byte are dropped; 2 characters give 1 byte and 8
        // characters give 5.
        int numBytes = str.Length*5/8;
        byte[] bytes = new Byte[numBytes];

        // Work with the assumption that all letters are upper case.
        str = str.ToUpper();

        // Short circuit single character hashes. They end up prepending zeros, resulting in garbage.
        // An empty or one-character string holds no whole byte.
        if (str.Length < 2)
            return bytes;
        if (str.Length < 3)
        {
            bytes[0] = (byte) (ValidChars.IndexOf(str[0]) | (ValidChars.IndexOf(str[1]) << 5));
            return bytes;
        }

        // start by pretending we have a byte already (because we have to look forward, not backward)
        int currentByte = ValidChars.IndexOf(str[0]) | (ValidChars.IndexOf(str[1]) << 5);
        int nextChar;
        int bitsLeft = 10;

        nextChar = 2;

        // work through each byte in the output array, one by one
        for (int b = 0; b < bytes.Length; b++)
        {
            // stuff the current character into that byte
            bytes[b] = (byte) currentByte;

            // pop off the byte we just stored, ready for the next iteration
            currentByte >>= 8;
            bitsLeft -= 8;

            // do we need more bits to have another full byte?
            while (bitsLeft < 8 && nextChar < str.Length)
            {
                // Each new symbol lands just above the bits still buffered, matching the
                // low-bits-first order of the encoder.
                currentByte |= ValidChars.IndexOf(str[nextChar++]) << bitsLeft;
                bitsLeft += 5;
            }
        }

        return bytes;
    }
}
