namespace FieldBus.Torrelio
{
    using System;
    using Org.BouncyCastle.Crypto.Digests;

    /// <summary>
    /// BLAKE2s (RFC 7693) as the SHICP hash needs it, handed on to BouncyCastle's Blake2sDigest.
    /// </summary>
    internal class Blake2s
    {
        /// <summary>
        /// Hashes the first inLen bytes of input into output (outLen bytes, 1 to 32), keyed with the
        /// first keyLen bytes of key when keyLen is above 0. Returns 0, or -1 when the lengths are
        /// out of range.
        /// </summary>
        public int Blake2S(ref byte[] output, int outLen, byte[] key, int keyLen, byte[] input, int inLen)
        {
            if (output == null || outLen < 1 || outLen > 32 || output.Length < outLen || keyLen < 0 || keyLen > 32
                || inLen < 0 || (input?.Length ?? 0) < inLen || (keyLen > 0 && (key == null || key.Length < keyLen)))
            {
                return -1;
            }

            var digest = new Blake2sDigest(keyLen > 0 ? key.AsSpan(0, keyLen).ToArray() : null, outLen, null, null);
            digest.BlockUpdate(input ?? Array.Empty<byte>(), 0, inLen);
            digest.DoFinal(output, 0);
            return 0;
        }
    }
}
