using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using BelsaBex.FileUtilities.BinaryFile;
using BelsaBex.FileUtilities.Exceptions;

namespace BelsaBex.FileUtilities
{
    /// <summary>
    ///     Data Transfer object to store data verification via a signature and compression.
    /// </summary>
    public sealed class SignedDataTransfer
    {
        RSACryptoServiceProvider _rsa;

        /// <summary>
        ///     Create an unset SignedDataTransfer object.
        /// <para>Keys must be set using the "SetKey(string)" method before further actions are taken.</para>
        /// </summary>
        public SignedDataTransfer()
        {
            _rsa = null;
        }

        /// <summary>
        ///     Create a SignedDataTransfer object with the supplied key.
        /// </summary>
        /// <param name="publicKey">A public RSA key in string format.</param>
        public SignedDataTransfer(string publicKey)
        {
            SetKey(publicKey);
        }


        /// <summary>
        ///     Compressed bytes representing the data being signed or verified.
        /// </summary>
        public byte[] DdfData
        {
            get;
            set;
        }

        
        /// <summary>
        ///     Signature for the data.
        /// </summary>
        public byte[] Signature
        {
            get;
            set;
        }


        /// <summary>
        ///     Establish the key being used for signature verification.
        /// </summary>
        /// <param name="publicKey">A public RSA key in string format.</param>
        public void SetKey(string publicKey)
        {
            if (string.IsNullOrWhiteSpace(publicKey))
                throw new ArgumentException(@"Cannot have an empty key string", nameof(publicKey));
            _rsa = new RSACryptoServiceProvider();
            _rsa.FromXmlString(publicKey);

        }

        public bool TryGetData(out byte[] dataBytes)
        {
            dataBytes = null;
            try
            {
                dataBytes = GetData();
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        ///     Get the decompressed data from a verified signature.
        /// </summary>
        /// <returns>Byte array of the decompressed data.</returns>
        public byte[] GetData()
        {
            if (_rsa == null)
            {
                throw new SignatureException("Signature key not set");
            }
            if (Signature == null)
            {
                throw new SignatureException("File contains no signature");
            }
            using (var stream = new MemoryStream(DdfData))
            {
                using (var unzip = new GZipStream(stream, CompressionMode.Decompress))
                {
                    using (var decompressedStream = new MemoryStream((int)(DdfData.Length * 1.5)))
                    {
                        unzip.CopyTo(decompressedStream);
                        if (!ValidateSignatureHash(decompressedStream))
                        {
                            throw new SignatureException("Incorrect key");
                        }
                        return decompressedStream.ToArray();
                    }
                }
            }
        }


        bool ValidateSignatureHash(MemoryStream dataStream)
        {
            dataStream.Position = 0;
            byte[] hash;
            string oid;
            using (var hashAlgorithm = GetHashAlgorithm(out oid))
            {
                hash = hashAlgorithm.ComputeHash(dataStream);
            }

            return _rsa.VerifyHash(hash, oid, Signature);
        }


        /// <summary>
        ///     Set the data to be later verified or signed.
        /// </summary>
        /// <param name="dataBytes">Data to be verified or signed.</param>
        public void SetData(byte[] dataBytes)
        {
            if (_rsa == null)
            {
                throw new SignatureException("Signature key not set");
            }
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var zipStream = new GZipStream(ms, CompressionMode.Compress))
                    {
                        zipStream.Write(dataBytes, 0, dataBytes.Length);
                        zipStream.Flush();
                    }
                    DdfData = ms.ToArray();
                }
            }
            catch (Exception e)
            {
                DdfData = null;
                throw new EncodeException("Cannot encode data", e);
            }
            using (var hashAlgorithm = GetHashAlgorithm(out var oid))
            {
                Signature = _rsa.SignData(dataBytes, hashAlgorithm);
            }
        }


        HashAlgorithm GetHashAlgorithm(out string oid)
        {
            if (_rsa == null)
            {
                throw new SignatureException("Signature key not set");
            }
            if (_rsa.KeySize <= 1024)
            {
                oid = CryptoConfig.MapNameToOID("SHA1");
                return SHA1.Create();
            }
            oid = CryptoConfig.MapNameToOID("SHA256");
            return SHA256.Create();
        }


        /// <summary>
        ///     Deserialize a signed .ddf file into a SignedDataTransfer object.
        /// </summary>
        /// <param name="filename">Path to the .ddf file.</param>
        public static SignedDataTransfer Deserialize(string filename)
        {
            try
            {
                return IxviVelStudioBinaryFormatter.Decode(filename);
            }
            catch (Exception e)
            {
                throw new FileLoadException("File is not readable via serialisation", e);
            }
        }

        /// <summary>
        ///     Serialize this object to a given .ddf file.
        /// </summary>
        /// <param name="filename">Path for the created file.</param>
        public void Serialize(string filename)
        {
            IxviVelStudioBinaryFormatter.Encode(filename, this);
        }
    }
}
