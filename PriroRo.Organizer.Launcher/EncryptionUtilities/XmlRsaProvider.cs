/*
 * Implements an RSA key container that stores key components as LargeNumber values. Components can
 * be filled either from the RSA XML key format or from an RSAParameters structure. Both import
 * paths replace all eight components, so nothing from an earlier import survives, and any private
 * component absent from the input becomes null. keySizeBytes records the key length in bytes,
 * either the 128-byte default or the constructor argument divided by eight.
 */
using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using StringTable = TextResources.StringTable;

namespace EncryptionUtilities
{
    internal sealed partial class ConfigLoader
    {
        internal partial class XmlRsaProvider : RSA
        {
            /// <summary>
            /// Static and not assigned anywhere in this class.
            /// </summary>
            private static byte[] emptyBuffer;
            private int keySizeBytes;
            private LargeNumber modulus;
            private LargeNumber exponent;
            private LargeNumber primeP;
            private LargeNumber primeQ;
            private LargeNumber exponentP;
            private LargeNumber exponentQ;
            private LargeNumber inverseQ;
            private LargeNumber privateExponent;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public XmlRsaProvider()
            {
                // 0x80 bytes is 128 bytes, which equals 1024 bits.
                this.keySizeBytes = 0x80;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public XmlRsaProvider(int keySize)
            {
                // Converts bits to bytes with integer division, so 2048 becomes 256; a size that
                // is not a multiple of eight is truncated.
                this.keySizeBytes = keySize / 8;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void FromXmlString(string xmlString)
            {
                StringReader input = new StringReader(xmlString);
                XmlTextReader reader = new XmlTextReader(input);
                // A null resolver keeps the reader from fetching any external resources the XML
                // refers to.
                reader.XmlResolver = null;
                XmlNodeType nodeType;
                // Clears every component first, so a document lacking some elements leaves them
                // null rather than holding values from a previous import.
                this.privateExponent = this.inverseQ = this.exponentQ = this.exponentP = this.primeQ = this.primeP = this.exponent = this.modulus = null;

                while ((nodeType = reader.MoveToContent()) != XmlNodeType.None)
                {
                    if (nodeType == XmlNodeType.Element)
                    {
                        string name = reader.Name;
                        // Each TryReadElement call tests the current element against one table
                        // name and, on a match, fills the referenced field; the first match wins.
                        if (this.TryReadElement(reader, name, StringTable.GetString(40948), ref this.modulus)) continue;
                        if (this.TryReadElement(reader, name, StringTable.GetString(40966), ref this.exponent)) continue;
                        if (this.TryReadElement(reader, name, StringTable.GetString(40986), ref this.primeP)) continue;
                        if (this.TryReadElement(reader, name, StringTable.GetString(40992), ref this.primeQ)) continue;
                        if (this.TryReadElement(reader, name, StringTable.GetString(40998), ref this.exponentP)) continue;
                        if (this.TryReadElement(reader, name, StringTable.GetString(41006), ref this.exponentQ)) continue;
                        if (this.TryReadElement(reader, name, StringTable.GetString(41014), ref this.inverseQ)) continue;
                        if (this.TryReadElement(reader, name, StringTable.GetString(41034), ref this.privateExponent)) continue;
                        // An element that matches none of the names has its text content consumed
                        // and is otherwise ignored.
                        reader.ReadString();
                    }
                    else
                    {
                        // Apart from elements, only end tags are accepted, and any other node type
                        // aborts the load with ArgumentException.
                        if (nodeType != XmlNodeType.EndElement)
                        {
                            throw new ArgumentException();
                        }
                        reader.ReadEndElement();
                    }
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void ImportParameters(RSAParameters parameters)
            {
                // Modulus and Exponent are always wrapped, and LargeNumber receives whatever
                // arrays the structure holds, including null ones.
                this.modulus = new LargeNumber(parameters.Modulus);
                this.exponent = new LargeNumber(parameters.Exponent);
                // Each private component is created only when its array is present, so public-only
                // parameters leave P, Q, DP, DQ, InverseQ and D null.
                this.primeP = !object.ReferenceEquals(parameters.P, null) ? new LargeNumber(parameters.P) : null;
                this.primeQ = !object.ReferenceEquals(parameters.Q, null) ? new LargeNumber(parameters.Q) : null;
                this.exponentP = !object.ReferenceEquals(parameters.DP, null) ? new LargeNumber(parameters.DP) : null;
                this.exponentQ = !object.ReferenceEquals(parameters.DQ, null) ? new LargeNumber(parameters.DQ) : null;
                this.inverseQ = !object.ReferenceEquals(parameters.InverseQ, null) ? new LargeNumber(parameters.InverseQ) : null;
                this.privateExponent = !object.ReferenceEquals(parameters.D, null) ? new LargeNumber(parameters.D) : null;
            }
        }
    }
}
