/*
 * Turns a resource stream into a byte array. It skips three header bytes and reads a flags byte,
 * which it complements. It then DES-decrypts the rest if bit 0x02 is set and inflates it if bit
 * 0x08 is set. Both steps write into static MemoryStream buffers shared by every call.
 * DecodeStreamLocked serialises calls with syncRoot. DecodeStreamSafe uses it and falls back to an
 * unlocked call when a HostProtectionException is thrown.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Reflection;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security;

namespace App
{
    internal class PayloadDecoder
    {
        /// <summary>
        /// Guards the two shared buffers below for the length of one DecodeStream call.
        /// </summary>
        private static readonly object syncRoot;

        private static readonly MemoryStream decryptBuffer;

        private static readonly MemoryStream inflateBuffer;

        static PayloadDecoder()
        {
            decryptBuffer = new MemoryStream(0);
            inflateBuffer = new MemoryStream(0);
            syncRoot = new object();
        }

        /// <summary>
        /// Reads the token text from the assembly's full name, skipping the 15 characters of
        /// "PublicKeyToken=". It parses the next 16 hex digits as a long. The parsed value's bytes
        /// are reversed so they follow the hex text's order on a little-endian host: for example,
        /// "0011223344556677" gives 00 11 22 33 44 55 66 77. An unsigned assembly ("null") or any
        /// parse failure returns null.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {


                string fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");

                if (index < 0)
                {
                    index = fullName.IndexOf("publickeytoken=");
                }

                if (index < 0)
                {


                    return null;
                }

                index += 15;

                if (fullName[index] == 'n' ||
                    fullName[index] == 'N')
                {



                    return null;
                }

                string hex = fullName.Substring(index, 16);
                long token = Int64.Parse(hex,
                                        NumberStyles.HexNumber);
                byte[] bytes = BitConverter.GetBytes(token);

                Array.Reverse(bytes);
                return bytes;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// The lock is needed because decryptBuffer and inflateBuffer are static and reused, so two
        /// decodes running at once would interleave their writes.
        /// </summary>
        internal static byte[] DecodeStreamLocked(Stream stream)
        {
            byte[] result;

            lock (PayloadDecoder.syncRoot)
            {
                result = DecodeStream(97L, stream);
            }

            return result;
        }

        internal static byte[] DecodeStreamSafe(long seed, Stream stream)
        {
            try
            {
                return DecodeStreamLocked(stream);
            }
            catch (System.Security.HostProtectionException)
            {
                return DecodeStream(97L, stream);
            }
        }

        internal static byte[] DecodeStream(long seed, Stream stream)
        {
            Stream source = stream;
            MemoryStream result = null;
            
            // Reads and discards the first three bytes of the stream.
            for (int i = 1; i < 4; i++)
            {
                int temp = stream.ReadByte();
            }

            // The flags byte is stored complemented. For example, a stored byte 0xF5 becomes
            // 0xFF0A, which sets both 0x02 (decrypt) and 0x08 (inflate).
            ushort flags = (ushort)stream.ReadByte();
            flags = (ushort)~flags;

            if ((flags & 0x0002) != 0)
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                // An 8-byte IV and then an 8-byte key follow the flags byte.
                byte[] iv = new byte[8];
                stream.Read(iv, 0, 8);
                des.IV = iv;

                byte[] key = new byte[8];
                stream.Read(key, 0, 8);
                // When all eight stored key bytes are zero, the executing assembly's public key
                // token is used as the key instead.
                bool keyIsEmpty = true;

                foreach (byte b in key)
                {
                    if (b != 0x00)
                    {
                        keyIsEmpty = false;
                        break;
                    }
                }

                if (keyIsEmpty)
                {
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }

                des.Key = key;

                // Rewinds the shared buffer so this call writes from its start.
                PayloadDecoder.decryptBuffer.Position = 0;

                {
                    ICryptoTransform decryptor = des.CreateDecryptor();

                    {
                        int inputBlockSize = decryptor.InputBlockSize;

                        {
                            byte[] outputBlock = new byte[decryptor.OutputBlockSize];

                            {
                                byte[] inputBlock = new byte[decryptor.InputBlockSize];

                                {
                                    int position = (int)stream.Position;
                                    int written;
                                    // Whole blocks are transformed while more than one block
                                    // remains after the current position, and the last block goes
                                    // to TransformFinalBlock, which removes padding. With 8-byte
                                    // DES blocks and 24 bytes left, the loop runs twice and the
                                    // final call gets 8 bytes.
                                    while (position + inputBlockSize < stream.Length)
                                    {
                                        int temp = stream.Read(inputBlock, 0, inputBlockSize);
                                        written = decryptor.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
                                        PayloadDecoder.decryptBuffer.Write(outputBlock, 0, written);
                                        position += inputBlockSize;
                                    }

                                    stream.Read(inputBlock, 0, (int)(stream.Length - position));
                                    {
                                        byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)
                                        (stream.Length - position));

                                        PayloadDecoder.decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
                                        // Switching source to the rewound plaintext buffer makes
                                        // the inflate step below read decrypted bytes rather than
                                        // the raw stream.
                                        source = PayloadDecoder.decryptBuffer;
                                        source.Position = 0L;
                                        result = PayloadDecoder.decryptBuffer;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            {
                {
                    {
                        {
                            if ((flags & 0x0008) != 0)
                            {
                                PayloadDecoder.inflateBuffer.Position = 0L;
                                // Reads from source, which is either the raw stream after the
                                // header or the decrypted buffer.
                                DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress);

                                int bufferSize = 1000;
                                byte[] buffer = new byte[bufferSize];

                                int read;
                                // Reads in 1000-byte chunks and stops after the first read that
                                // returns fewer than 1000 bytes.
                                do
                                {
                                    read = inflater.Read(buffer, 0, bufferSize);

                                    if (read > 0)
                                    {
                                        PayloadDecoder.inflateBuffer.Write(buffer, 0, read);
                                    }
                                } while (read >= bufferSize);

                                result = PayloadDecoder.inflateBuffer;
                            }

                            // Result is non-null when either step ran. ToArray returns a copy, so
                            // later reuse of the shared buffer does not change the returned array.
                            if (result != null)
                            {
                                return result.ToArray();
                            }

                            {
                                // When neither flag is set, the bytes left in the original stream
                                // after the header are returned unchanged.
                                byte[] rest = new byte[stream.Length - stream.Position];
                                int count = stream.Read(rest, 0, rest.Length);
                                return rest;
                            }
                        }
                    }
                }
            }
        }
    }
}
