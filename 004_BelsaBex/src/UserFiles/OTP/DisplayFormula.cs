/*
 * Serializable holder for two formula strings, one for reading from and one for writing to a
 * drive; both start empty.
 */
using System;
namespace BelsaBex.UserFiles.OTP
{
    [Serializable]
    public class DisplayFormula
    {
        public string ReadFromDriveFormula { get; set; } = string.Empty;
        public string WriteToDriveFormula { get; set; } = string.Empty;
    }
}
