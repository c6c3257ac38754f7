/*
 * Accepts a gateway entry when the text parses as a valid IP address that is either zero or not
 * reserved, and returns IP-specific messages otherwise.
 */
using System.Globalization;
using System.Net;
using System.Windows.Controls;
using FieldBus;
using IxviVelStudio2.Resources.Strings;

namespace IxviVelStudio2.Validators
{
    public class GatewayValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is string s && IpAddressHelper.ParseIpAddress(s, out IPAddress address) == IpAddressValidationEnum.Valid)
            {
                // A zero address passes without the reserved check. Broadcast gets its own
                // message, while reserved and every other status share the invalid-IP message.
                return IpAddressHelper.ToUInt(address) == 0
                    ? ValidationResult.ValidResult
                    : (IpAddressHelper.GetAddressReservedStatus(address)) switch
                {
                        ReservedStatus.Ok => ValidationResult.ValidResult,
                        ReservedStatus.BroadCast => new ValidationResult(false, ErrorMessageStrings.IP_Broadcast_Error),
                        ReservedStatus.Reserved => new ValidationResult(false, ErrorMessageStrings.IP_Error_Invalid),
                        _ => new ValidationResult(false, ErrorMessageStrings.IP_Error_Invalid),
                };
            }
            else
            {
                return new ValidationResult(false, ErrorMessageStrings.IP_Error_Invalid);
            }
        }
    }
}
