/*
 * Each NDEF record type is encoded and decoded into a fresh instance, and the decoded fields must
 * equal the ones set. Edge cases check that a NoData PLC status drops the payload, that a pairing
 * record without digits still gives a six-character pin, and that malformed payloads throw
 * DecodeNdefException and leave the record invalid.
 */
using System;
using BelsaBex.Nfc.OptistickSmart;
using Xunit;

namespace BelsaBex.Tests.Nfc
{
    public class NdefDataTests
    {
        [Fact]
        public void ConfigRoundTrip()
        {
            // All four version parts are set, and 0x8001 has both the top and bottom bits of
            // sixteen set, so a truncated field would show.
            var config = new NdefDataConfig { OptistickName = "Pump 1", Version = new Version(3, 7, 1, 2), ControlFlags = 0x8001 };

            var decoded = new NdefDataConfig();
            decoded.Decode(config.Encode());

            Assert.True(decoded.IsValid);
            Assert.Equal("Pump 1", decoded.OptistickName);
            Assert.Equal(new Version(3, 7, 1, 2), decoded.Version);
            Assert.Equal(0x8001, decoded.ControlFlags);
        }

        [Fact]
        public void ParameterRecordsRoundTrip()
        {
            // The three types share the ParameterNdefData base, so one loop runs the same round
            // trip over each.
            foreach (var (data, decoded) in new (ParameterNdefData, ParameterNdefData)[]
                     { (new NdefDataP(), new NdefDataP()), (new NdefDataEco(), new NdefDataEco()), (new NdefDataE(), new NdefDataE()) })
            {
                // 500 and 65535 need more than one byte, so values wider than a byte must survive.
                data.ParameterValues = new[] { 1, 500, 65535 };
                data.UserDefaultValues = new[] { 2 };

                decoded.Decode(data.Encode());

                Assert.True(decoded.IsValid);
                Assert.Equal(new[] { 1, 500, 65535 }, decoded.ParameterValues);
                Assert.Equal(new[] { 2 }, decoded.UserDefaultValues);
                // GroupZeroValues is never set, so decoding leaves it null rather than empty.
                Assert.Null(decoded.GroupZeroValues);
            }
        }

        [Fact]
        public void PlcRoundTripAndNoDataDropsPayload()
        {
            var plc = new NdefDataPlc { Status = PlcDataStatus.PAndEco, PlcBytes = new byte[] { 9, 8, 7 } };

            var decoded = new NdefDataPlc();
            decoded.Decode(plc.Encode());

            Assert.Equal(PlcDataStatus.PAndEco, decoded.Status);
            Assert.Equal(new byte[] { 9, 8, 7 }, decoded.PlcBytes);

            // The same instance is reused: a NoData record encoded with one byte decodes with
            // PlcBytes null.
            decoded.Decode(new NdefDataPlc { Status = PlcDataStatus.NoData, PlcBytes = new byte[] { 1 } }.Encode());
            Assert.Null(decoded.PlcBytes);
        }

        [Fact]
        public void PairingPinIsReadFromVersionOneRecords()
        {
            var pairing = new NdefDataPairing();

            pairing.Decode(new byte[] { 1, 1, (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6' });
            Assert.Equal("123456", pairing.PairingPin);
            var copy = new NdefDataPairing();
            // Encoding a decoded record and decoding it again keeps the pin.
            copy.Decode(pairing.Encode());
            Assert.Equal("123456", copy.PairingPin);

            // A record whose pin part is the single byte 0 still decodes to six characters, all
            // zero.
            pairing.Decode(new byte[] { 1, 1, 0 });
            Assert.Equal("000000", pairing.PairingPin);
        }

        [Fact]
        public void BadPayloadRaisesDecodeNdefException()
        {
            Assert.Throws<DecodeNdefException>(() => new NdefDataConfig().Decode(new byte[] { 2, 2, 1 }));
            Assert.Throws<DecodeNdefException>(() => new NdefDataP().Decode(new byte[] { 2, 2, 1, 10, 0, 0, 0, 0, 0 }));
            var plc = new NdefDataPlc();
            Assert.Throws<DecodeNdefException>(() => plc.Decode(new byte[] { 1, 1, 4, 200, 0, 1 }));
            // After a failed Decode the PLC record reports itself invalid.
            Assert.False(plc.IsValid);
        }
    }
}
