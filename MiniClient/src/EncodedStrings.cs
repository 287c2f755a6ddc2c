using System;
using System.Collections.Generic;

internal static class EncodedStrings
{
    #region Member Variables

    private static System.IO.BinaryReader reader;
    private static byte[] keyBytes;
    private static short keyLength;
    private static int state;
    private static byte[] publicKeyToken;
    private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(462);

    #endregion

    #region Public Function

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        lock (cache)
        {
            string text;

            if (cache.TryGetValue(id, out text))
            {
                return text;
            }

            if (reader == null)
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                state = 1610370;

                System.IO.Stream stream = assembly.GetManifestResourceStream("\u2002\u2001\u2008\u200B\u2008\u2007\u2002\u2002\u2004");

                int depth = 1;
                System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(depth, false);
                state ^= 6470 | depth;
                depth--;

                System.Diagnostics.StackFrame frame = trace.GetFrame(depth);
                System.Reflection.MethodBase method = frame == null ? null : frame.GetMethod();
                state ^= depth + 128;

                Type callerType = method == null ? null : method.DeclaringType;

                if (frame == null)
                {
                    state ^= 219315;
                }

                bool invalidCaller = callerType == typeof(System.RuntimeMethodHandle);
                state ^= 160;

                if (!invalidCaller)
                {
                    invalidCaller = callerType == null;
                    if (invalidCaller)
                    {
                        state ^= 219283;
                    }
                }

                if (invalidCaller == (trace != null))
                {
                    state ^= 32;
                }

                state ^= 6502 | (depth + 1);

                reader = new System.IO.BinaryReader(stream);

                short header = (short)(reader.ReadInt16() ^ -10370);

                if (header == 0)
                {
                    keyLength = (short)(reader.ReadInt16() ^ -18392);
                }
                else
                {
                    keyBytes = reader.ReadBytes(header);
                }

                System.Reflection.AssemblyName assemblyName;

                try
                {
                    assemblyName = assembly.GetName();
                }
                catch
                {
                    assemblyName = new System.Reflection.AssemblyName(assembly.FullName);
                }

                publicKeyToken = assemblyName.GetPublicKeyToken();
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                {
                    publicKeyToken = null;
                }

                state = (state & 268435314) ^ 6788;
            }

            int offset = id ^ 1808686255;

            reader.BaseStream.Position = offset;

            byte[] key;
            if (keyBytes != null)
            {
                key = keyBytes;
            }
            else
            {
                short length;
                if (keyLength == -1)
                {
                    length = (short)(reader.ReadInt16() ^ -7011 ^ offset);
                }
                else
                {
                    length = keyLength;
                }

                if (length == 0)
                {
                    key = null;
                }
                else
                {
                    key = reader.ReadBytes(length);
                }
            }

            int size = reader.ReadInt32() ^ offset ^ -1257847921;

            bool narrowChars = (size & int.MinValue) != 0;
            bool packed = (size & 0x40000000) != 0;

            size &= 0x3FFFFFFF;

            byte[] data = PayloadDecoder.Decode(key, reader.ReadBytes(size));

            if ((publicKeyToken != null) != (state != 1607814))
            {
                for (int index = 0; index < size; index++)
                {
                    byte entropy = publicKeyToken[index & 7];
                    entropy = (byte)(entropy << 3 | entropy >> 5);

                    data[index] = (byte)(data[index] ^ entropy);
                }
            }

            int check = state - 12;

            byte[] output;
            int outputLength;

            if (!packed)
            {
                output = data;
                outputLength = size;
            }
            else
            {
                outputLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                output = new byte[outputLength];
                Decompress(data, 4, output);
            }

            if (narrowChars && check == 1607802)
            {
                char[] chars = new char[outputLength];
                for (int index = 0; index < outputLength; index++)
                {
                    chars[index] = (char)output[index];
                }
                text = new string(chars);
            }
            else
            {
                text = System.Text.Encoding.Unicode.GetString(output, 0, output.Length);
            }

            check += (127 + (check & 3)) << 5;
            if (check != 1611930)
            {
                text = (((id + size) ^ 936568) ^ (check & 1293)).ToString("X");
            }

            text = string.Intern(text);
            cache.Add(id, text);

            if (cache.Count == 462)
            {
                reader.Close();
                reader = null;
                publicKeyToken = null;
                keyBytes = null;
            }

            return text;
        }
    }

    #endregion

    #region Non-Public Function

    private static int Decompress(byte[] input, int offset, byte[] output)
    {
        int position = 0;
        int flags = 0;
        int flagBit = 128;
        int total = output.Length;

        while (position < total)
        {
            if ((flagBit <<= 1) == 256)
            {
                flagBit = 1;
                flags = input[offset++];
            }

            if ((flags & flagBit) != 0)
            {
                int count = (input[offset] >> 2) + 3;
                int distance = ((input[offset] << 8) | input[offset + 1]) & 0x3FF;
                offset += 2;

                int source = position - distance;
                if (source < 0)
                {
                    return -1;
                }

                while (--count >= 0 && position < total)
                {
                    output[position++] = output[source++];
                }
            }
            else
            {
                output[position++] = input[offset++];
            }
        }

        return 0;
    }

    #endregion
}
