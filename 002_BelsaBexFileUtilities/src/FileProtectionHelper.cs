/*
 * Produces and checks one byte array: the GZip-compressed data followed by a 256-byte RSA
 * signature over those compressed bytes. SignViaRsa compresses the data, reserves space for the
 * signature, signs with SHA-256 and fills the tail. UnsignViaRsa splits off the tail and verifies
 * it against a SHA-256 hash of the rest. Only after that check does it decompress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using BelsaBex.FileUtilities.Exceptions;
using System.Text;

namespace BelsaBex.FileUtilities
{
    public static class FileProtectionHelper
    {
        private const int PasswordSaltByteSize = 16;
        private const int RsaSize = 2048;
        private const int RsaSignatureByteSize = (RsaSize / 8);
        private const int MinimumRsaEncryptedMessageByteSize = RsaSignatureByteSize + 16;

        public static byte[] SignViaRsa(string toSign, string privateKeyXml)
        {
            if (String.IsNullOrEmpty(toSign))
            {
                throw new EncodeException();
            }
            // The text is signed as its UTF-8 bytes; null or empty text throws EncodeException
            // before any key is loaded.
            return SignViaRsa(UTF8Encoding.UTF8.GetBytes(toSign), privateKeyXml);
        }
        public static byte[] SignViaRsa(byte[] toSign, string privateKeyXml)
        {
            if (String.IsNullOrEmpty(privateKeyXml))
            {
                throw new EncodeException();
            }
            if (toSign.Length < 1)
            {
                throw new EncodeException();
            }
            var compressedText = CompressionUtilities.Compress(toSign);
            // The buffer is the compressed bytes followed by 256 zero bytes; for example, 100
            // compressed bytes give 356 bytes, and the signature fills bytes 100 to 355.
            var finalBytes = MergeArrays(RsaSignatureByteSize, compressedText);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(privateKeyXml);
                // Only 2048-bit keys are accepted, because both the reserved space and
                // UnsignViaRsa assume a 256-byte signature.
                if (rsa.KeySize == RsaSize)
                {
                    var dataLength = finalBytes.Length - RsaSignatureByteSize;
                    rsa.SignData(finalBytes, 0, dataLength, SHA256.Create()).CopyTo(finalBytes, dataLength);
                }
                else
                {
                    throw new EncodeException();
                }
                return finalBytes;
            }
        }

        public static byte[] UnsignViaRsa(byte[] signedData, string publicKeyXml)
        {
            if (signedData == null || signedData.Length < MinimumRsaEncryptedMessageByteSize)
            {
                throw new DecodeException();
            }
            if (String.IsNullOrEmpty(publicKeyXml))
            {
                throw new DecodeException();
            }
            byte[] signature = new byte[RsaSignatureByteSize];
            // The last 256 bytes are the signature; everything before them is the signed payload.
            Array.Copy(signedData, signedData.Length - RsaSignatureByteSize, signature, 0, RsaSignatureByteSize);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKeyXml);
                var dataLength = signedData.Length - RsaSignatureByteSize;
                byte[] hash;
                using (var sha = SHA256.Create())
                {
                    hash = sha.ComputeHash(signedData, 0, dataLength);
                }
                if (!rsa.VerifyHash(hash, HashAlgorithmName.SHA256.ToString(), signature))
                {
                    throw new SignatureException();
                }
            }
            // Decompression runs only after verification passes; a payload that is not valid GZip
            // yields an empty array rather than an exception.
            return CompressionUtilities.Decompress(signedData.Take(signedData.Length - RsaSignatureByteSize).ToArray());
        }
        /// <summary>
        /// Allocates the summed lengths plus additionalCapacity, copies the arrays in order from
        /// the start, and leaves the extra bytes at the end zeroed.
        /// </summary>
        static byte[] MergeArrays(int additionalCapacity, params byte[][] arrays)
        {
            byte[] rv = new byte[arrays.Sum(a => a.Length) + additionalCapacity];
            int offset = 0;
            for (int i = 0; i < arrays.GetLength(0); i++)
            {
                arrays[i].CopyTo(rv, offset);
                offset += arrays[i].Length;
            }

            return rv;
        }
    }
}
