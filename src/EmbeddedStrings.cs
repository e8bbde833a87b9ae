/*
 * Loads a byte table once, in the static constructor, from a manifest resource that PayloadDecoder
 * decodes, and returns strings from it by byte offset. Each entry is a length prefix of one, two
 * or four bytes followed by that many bytes of UTF-16 text, and every returned string is interned.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;


namespace App
{
    internal class EmbeddedStrings
    {
        static EmbeddedStrings()
        {
            if (stringTable == null)
            {
                string resourceName = "RlNpc3Qk";
                byte[] nameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(nameBytes);
                Stream resource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                stringTable = PayloadDecoder
                    .DecodeStreamSafe(
                        97L, resource);
            }
        }

        internal readonly static byte[] stringTable;



        /// <summary>
        /// The top bits of the first byte choose the prefix size: 0 gives one byte (0 to 127), 10
        /// gives two big-endian bytes with 14 bits of length, and 11 gives four bytes with 30 bits.
        /// For example, 0x81 0x02 gives (0x01 &lt;&lt; 8) | 0x02 = 258 bytes, which is 129 UTF-16
        /// characters.
        /// </summary>
        internal static string ReadString(int offset)
        {
            int length = 0;
            if ((stringTable[offset] & 0x80)
                          == 0x00)
            {
                length = stringTable[offset];
                offset++;
            }
            else if ((stringTable[offset] & 0x40)
                          == 0x00)
            {
                length = ((stringTable[offset] & ~0x80) << 8);
                length |= stringTable[offset + 1];
                offset += 2;
            }
            else
            {
                length = ((stringTable[offset] & ~0xC0) << 24);
                length |= stringTable[offset + 1] << 16;
                length |= stringTable[offset + 2] << 8;
                length |= stringTable[offset + 3];
                offset += 4;
            }

            // A zero length returns the shared empty string without reading any text bytes.
            if (length < 1)
                return string.Empty;

            string text = Encoding.Unicode.GetString(stringTable,
                                                         offset, length);
            // Interning makes equal strings read from different offsets share one instance.
            return string.Intern(text);
        }
    }
}
