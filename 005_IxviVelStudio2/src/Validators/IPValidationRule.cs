/*
 * Validates a device IP address through ordered checks: a non-empty string, a valid parse, a
 * non-zero value, and a reserved status of Ok. The first check that fails decides the message.
 */
using FieldBus;
using IxviVelStudio2.Resources.Strings;
using System.Globalization;
using System.Windows.Controls;

namespace IxviVelStudio2.Validators
{
    public class IPValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is not string s)
            {
                return new ValidationResult(false, ErrorMessageStrings.IP_Error_Invalid);
            }

            if (string.IsNullOrEmpty(s))
            {
                return new ValidationResult(false, ErrorMessageStrings.IP_Error_Invalid);
            }


            if (IpAddressHelper.ParseIpAddress(s, out var address) != IpAddressValidationEnum.Valid)
            {
                return new ValidationResult(false, ErrorMessageStrings.IP_Error_Invalid);
            }

            // Unlike the DNS and gateway rules, a zero address is rejected here with its own
            // message.
            if (IpAddressHelper.ToUInt(address) == 0)
            {
                return new ValidationResult(false, ErrorMessageStrings.IP_Error_0_0_0_0);
            }

            // Only ReservedStatus.Ok passes. Broadcast has its own message, and reserved or any
            // other status reports a generic invalid address.
            return IpAddressHelper.GetAddressReservedStatus(address) switch
            {
                ReservedStatus.Ok => ValidationResult.ValidResult,
                ReservedStatus.BroadCast => new ValidationResult(false, ErrorMessageStrings.IP_Broadcast_Error),
                ReservedStatus.Reserved => new ValidationResult(false, ErrorMessageStrings.IP_Error_Invalid),
                _ => new ValidationResult(false, ErrorMessageStrings.IP_Error_Invalid),
            };
        }
    }
}
