using System;

/// <summary>
/// Deciphers embedded data.
/// </summary>
internal static class XorCipher {

    /// <summary>
    /// Deciphers the data in place.
    /// </summary>
    /// <param name="key">The key bytes.</param>
    /// <param name="data">The data.</param>
    /// <returns>The deciphered data.</returns>
    public static Byte[] Decrypt(Byte[] key, Byte[] data) {

        Byte seed = key[1];
        Int32 length = data.Length;
        // The start value depends on the data length, so one key yields different keystreams for
        // different lengths. The key needs at least three bytes.
        Byte previous = (Byte)((length + 11) ^ (seed + 7));
        UInt32 state = (key[0] | ((UInt32)key[2] << 8)) + ((UInt32)previous << 3);
        UInt16 random = 0;

        for(Int32 index = 0; index < length; index++) {

            // The generator advances once per two bytes. Even indexes use the low byte of its
            // upper 16 bits, and odd indexes use the high byte.
            if((index & 1) == 0) {

                state = state * 214013u + 2531011u;
                random = (UInt16)(state >> 16);
            }

            Byte current = (Byte)random;
            random >>= 8;

            Byte encrypted = data[index];
            data[index] = (Byte)(encrypted ^ seed ^ (previous + 3) ^ current);
            // Each byte depends on the previous ciphertext byte, so data must be processed from
            // index 0 in order.
            previous = encrypted;
        }

        return data;
    }
}
