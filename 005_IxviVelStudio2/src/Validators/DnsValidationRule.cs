/*
 * Accepts a DNS server entry when the text parses as a valid IP address that is either zero or not
 * reported as reserved by IpAddressHelper. Otherwise it returns a failed result whose message
 * depends on the reserved status.
 */
using System.Globalization;
using System.Net;
using System.Windows.Controls;
using FieldBus;
using IxviVelStudio2.Resources.Strings;

namespace IxviVelStudio2.Validators
{
    public class DnsValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is string s && IpAddressHelper.ParseIpAddress(s, out IPAddress address) == IpAddressValidationEnum.Valid)
            {
                // An address whose numeric value is zero is accepted without the reserved check.
                if (IpAddressHelper.ToUInt(address) == 0)
                {
                    return ValidationResult.ValidResult;
                }
                else
                {
                    // Only Ok passes. Broadcast and reserved addresses each get their own DNS
                    // message, and any other status falls back to the generic IP error.
                    return IpAddressHelper.GetAddressReservedStatus(address) switch
                    {
                        ReservedStatus.Ok => ValidationResult.ValidResult,
                        ReservedStatus.BroadCast => new ValidationResult(false, ErrorMessageStrings.Dns_Broadcast_Error),
                        ReservedStatus.Reserved => new ValidationResult(false, ErrorMessageStrings.Dns_Error_x_x_x_0),
                        _ => new ValidationResult(false, ErrorMessageStrings.IP_Error_Invalid),
                    };
                }
            }
            else
            {
                return new ValidationResult(false, ErrorMessageStrings.Dns_Error_Invalid);
            }
        }
    }
}
