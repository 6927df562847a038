/*
 * Encrypts or decrypts bytes in counter mode and keeps an HMAC-SHA1 over the ciphertext. AES in
 * ECB mode encrypts an incrementing counter, and that result is XORed with the data. The
 * constructor derives the cipher key, the HMAC key and a two-byte password verifier from one
 * PBKDF2 stream, so both sides need the same password, salt and key size. All data must pass
 * through TransformBlock, and the caller then reads ComputeHash.
 */
using System;
using System.Security.Cryptography;

internal sealed class AesHmacTransform : IDisposable, ICryptoTransform
{
    int blockSize;

    ICryptoTransform encryptor;

    readonly byte[] counter;

    byte[] keyStream;

    int keyStreamPosition;

    byte[] passwordVerifier;

    HMACSHA1 hmac;

    bool hashFinalized;

    bool encrypting;

    /// <summary>
    /// Only key sizes 16 and 32 are accepted, and the salt must be half the key size (8 bytes for
    /// 16). Anything else throws.
    /// </summary>
    public AesHmacTransform(string password, byte[] salt, int keySize, bool encrypt)
    {
        switch ( keySize )
        {
        case 16:
        case 32:
            if ((salt.Length != (keySize / 2)))
            {
                throw new Exception(string.Concat(new object[] { StringTable.GetString(-426017905), keySize / 2, StringTable.GetString(-426017940), keySize }));
            }

            blockSize = keySize;
            keyStream = new byte[blockSize];
            // Starting at 16 marks the key stream as used up, so the first byte transformed steps
            // the counter and encrypts a fresh block.
            keyStreamPosition = 16;
            Rfc2898DeriveBytes keyGenerator = new Rfc2898DeriveBytes(password, salt, 1000);
            var rijndael = new RijndaelManaged();
            rijndael.Mode = CipherMode.ECB;
            counter = new byte[blockSize];
            // The order of the GetBytes calls decides which derived bytes become the cipher key,
            // the HMAC key and the verifier. Reordering them changes all three.
            byte[] encryptionKey = keyGenerator.GetBytes(blockSize);
            byte[] hmacKey = keyGenerator.GetBytes(blockSize);
            encryptor = rijndael.CreateEncryptor(encryptionKey, hmacKey);
            passwordVerifier = keyGenerator.GetBytes(2);
            hmac = new HMACSHA1(hmacKey);
            encrypting = encrypt;
            return;
        }

        throw new Exception(StringTable.GetString(-426017856) + keySize + StringTable.GetString(-426017879));
    }

    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
        // Decryption hashes the incoming ciphertext and encryption hashes the produced ciphertext
        // below, so both directions authenticate the same bytes.
        if (!encrypting)
        {
            this.hmac.TransformBlock(inputBuffer, inputOffset, inputCount, inputBuffer, inputOffset);
        }

        for (int index = 0; (index < inputCount); index++)
        {
            if ((keyStreamPosition == 16))
            {
                int counterIndex = 0;
                // Increments the counter little-endian with carry: byte 0 rises first, and a wrap
                // to 0 carries into the next byte. A fresh counter therefore becomes 1 before its
                // first encryption.
                while ((this.counter[counterIndex] = ((byte)(this.counter[counterIndex] + 1))) == 0)
                {
                    counterIndex++;
                }

                this.encryptor.TransformBlock(this.counter, 0, this.blockSize, this.keyStream, 0);
                this.keyStreamPosition = 0;
            }

            outputBuffer[(index + outputOffset)] = ((byte)((inputBuffer[(index + inputOffset)] ^ this.keyStream[this.keyStreamPosition++])));
        }

        if (encrypting)
        {
            this.hmac.TransformBlock(outputBuffer, outputOffset, inputCount, outputBuffer, outputOffset);
        }

        return inputCount;
    }

    public byte[] GetVerifier()
    {
        return passwordVerifier;
    }

    /// <summary>
    /// Finalizes the HMAC only once, so repeated calls return the same value.
    /// </summary>
    public byte[] ComputeHash()
    {
        if (!hashFinalized)
        {
            hmac.TransformFinalBlock(new byte[0], 0, 0);
            hashFinalized = true;
        }

        return (hmac.Hash);
    }

    /// <summary>
    /// Always throws, so every byte has to go through TransformBlock.
    /// </summary>
    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        throw new NotImplementedException(StringTable.GetString(-426017962));
    }

    public int InputBlockSize
    {
        get
        {
            return blockSize;
        }
    }

    public int OutputBlockSize
    {
        get
        {
            return blockSize;
        }
    }

    public bool CanTransformMultipleBlocks
    {
        get
        {
            return true;
        }
    }

    public bool CanReuseTransform
    {
        get
        {
            return true;
        }
    }

    public void Dispose()
    {
        encryptor.Dispose();
    }
}
