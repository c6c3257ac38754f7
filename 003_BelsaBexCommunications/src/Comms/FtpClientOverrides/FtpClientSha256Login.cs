namespace BelsaBex.Communications.Comms.FtpClientOverrides
{
    using System;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using FluentFTP;

    /// <summary>
    /// FTP client for the Ethernet modules, which take the SHA-256 of the password, as lower-case
    /// hex, in place of the password itself.
    /// </summary>
    internal sealed class FtpClientSha256Login : FtpClient
    {
        /// <summary>
        /// Initializes a client for the given module and login.
        /// </summary>
        public FtpClientSha256Login(string host, NetworkCredential credentials) : base(host, credentials)
        {
        }

        /// <summary>
        /// Logs in with the SHA-256 of the password.
        /// </summary>
        protected override void Authenticate(string userName, string password, string account)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty));
            base.Authenticate(userName, Convert.ToHexString(hash).ToLowerInvariant(), account);
        }
    }
}
