/*
 * Builds a colon-separated MAC address string from the data bytes, reading four characters per
 * step while the next character is positive.
 */
using System;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    // NOTE: This may return a blank string
    internal class Gen2CmdE904MacAddress : Gen2CmdE9Data
    {
        public Gen2CmdE904MacAddress(byte[] dataBytes) : base(dataBytes)
        {
            var mac = string.Empty;
            while (Reader.PeekChar() > 0)
            {
                var part = Reader.ReadAsciiString(2);
                // Each step reads two 2-character pieces and puts the second before the first, so
                // "AB" followed by "CD" gives "CDAB".
                var macPart = Reader.ReadAsciiString(2) + part;
                if (string.IsNullOrEmpty(macPart))
                {
                    break;
                }

                mac += macPart;
                mac += ":";
            }

            // A colon is appended after every step, so the last one is removed here.
            mac = mac.Trim();
            if (mac.EndsWith(":"))
                mac = mac.Remove(mac.LastIndexOf(":", StringComparison.Ordinal));

            MacAddress = mac;
        }

        public string MacAddress { get; }
    }
}
