/*
 * Covers compression, RSA signing of strings and of signed-data files, and XML serialisation. A
 * single RSA key signs with its private XML form and verifies with the public one, so each signing
 * test checks that a verify with the matching public key succeeds and that tampering or a wrong
 * key is refused.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BelsaBex.FileUtilities;
using BelsaBex.FileUtilities.Exceptions;
using BelsaBex.UserFiles.OTP;
using Xunit;

namespace BelsaBex.Tests.FileUtilities
{
    public class FileUtilitiesTests
    {
        /// <summary>
        /// Created once for the class; PrivateKey exports the private parameters, PublicKey only
        /// the public ones.
        /// </summary>
        private static readonly RSA Key = RSA.Create(2048);
        private static string PrivateKey => Key.ToXmlString(true);
        private static string PublicKey => Key.ToXmlString(false);

        [Fact]
        public void CompressRoundTrip()
        {
            // A thousand identical bytes compress well, so the shorter-length assert holds.
            var data = Encoding.UTF8.GetBytes(new string('x', 1000));

            var compressed = CompressionUtilities.Compress(data);

            Assert.True(compressed.Length < data.Length);
            Assert.Equal(data, CompressionUtilities.Decompress(compressed));
        }

        [Fact]
        public void SignedDataVerifiesAndTamperedCopyIsRefused()
        {
            var signed = FileProtectionHelper.SignViaRsa("drive list", PrivateKey);

            Assert.Equal("drive list", Encoding.UTF8.GetString(FileProtectionHelper.UnsignViaRsa(signed, PublicKey)));

            // Flipping one byte of a well-formed blob gives SignatureException, while ten zero
            // bytes fail earlier with DecodeException, so the two faults stay distinguishable.
            signed[10] ^= 0xff;
            Assert.Throws<SignatureException>(() => FileProtectionHelper.UnsignViaRsa(signed, PublicKey));
            Assert.Throws<DecodeException>(() => FileProtectionHelper.UnsignViaRsa(new byte[10], PublicKey));
        }

        [Fact]
        public void SignedDataFileWriteAndRead()
        {
            var path = Path.GetTempFileName();
            var data = Encoding.UTF8.GetBytes("firmware list");
            var writer = new SignedDataTransfer(PrivateKey);
            writer.SetData(data);
            // The compressed data is whole: its gzip footer ends with the data's length.
            Assert.Equal(data.Length, BitConverter.ToInt32(writer.DdfData, writer.DdfData.Length - 4));
            writer.Serialize(path);

            var reader = SignedDataTransfer.Deserialize(path);
            // A file read back has no key, so GetData throws until SetKey is called.
            Assert.Throws<SignatureException>(() => reader.GetData());
            reader.SetKey(PublicKey);

            Assert.Equal(data, reader.GetData());
            reader.SetKey(RSA.Create(2048).ToXmlString(false));
            // With an unrelated public key, TryGetData reports false instead of throwing.
            Assert.False(reader.TryGetData(out _));
            File.Delete(path);
        }

        [Fact]
        public void XmlRoundTripPlainAndCompressed()
        {
            var processor = new XmlDataProcessor();
            var file = new ParameterFile { Brand = "brand" };
            file.WatchParameters.Add("P1-01");

            // One object goes through both the plain and the compressed path, and each result is
            // checked on a different property.
            var plain = processor.DeserialiseXmlData<ParameterFile>(processor.SerializeXmlData(file));
            var compressed = processor.DeserialiseCompressedXmlData<ParameterFile>(processor.SerialiseCompressedXmlData(file));

            Assert.Equal("brand", plain.Brand);
            Assert.Equal(new[] { "P1-01" }, compressed.WatchParameters);
        }
    }
}
