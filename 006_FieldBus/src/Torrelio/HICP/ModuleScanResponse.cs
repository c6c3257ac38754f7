/*
 * Parses an ASCII HICP scan reply into the properties inherited from ScanResponse. The text has
 * NUL characters removed, is trimmed, and is split on semicolons into key=value fields. Each field
 * whose trimmed key matches a known HicpString name sets one property. Fields with other keys are
 * skipped. IsDataValid is set true only when exactly 12 fields are present, and it is cleared
 * again if any value fails to parse.
 */
namespace FieldBus.Torrelio.HICP;

using System;
using System.Net;
using System.Text;

internal class ModuleScanResponse : ScanResponse
{
    /// <summary>
    /// </summary>
    /// <param name="messageBytes"></param>
    public ModuleScanResponse(byte[] messageBytes)
        : base(messageBytes)
    {
        var messageString = Encoding.ASCII.GetString(messageBytes).Replace("\0", string.Empty).Trim();

        var splitMessage = messageString.Split(';');

        // Any other field count returns before IsDataValid or any property is set.
        if (splitMessage.Length != 12)
        {
            return;
        }

        this.IsDataValid = true;
        foreach (var message in splitMessage)
        {
            // A field with no '=' or with more than one '=' does not split into exactly two parts,
            // so it is ignored without affecting validity.
            var responseData = message.Split('=');
            try
            {
                if (responseData.Length == 2)
                {
                    // Only leading whitespace is removed from the value, while keys are trimmed on
                    // both sides before comparison.
                    var value = responseData[1].TrimStart();

                    if (responseData[0].Trim() == HicpString.ProtocolVersionString)
                    {
                        this.ProtocolVersion = new Version(value);
                    }
                    else if (responseData[0].Trim() == HicpString.FieldBusModuleTypeString)
                    {
                        this.FieldBusModuleType = value;
                    }
                    else if (responseData[0].Trim() == HicpString.ModuleVersionString)
                    {
                        this.ModuleVersion = new Version(value);
                    }
                    else if (responseData[0].Trim() == HicpString.MacAddressString)
                    {
                        this.MacAddress = value;
                    }
                    else if (responseData[0].Trim() == HicpString.IpString)
                    {
                        this.IpAddress = IPAddress.Parse(value);
                    }
                    else if (responseData[0].Trim() == HicpString.SubnetMaskString)
                    {
                        this.SubnetMask = IPAddress.Parse(value);
                    }
                    else if (responseData[0].Trim() == HicpString.GatewayString)
                    {
                        this.Gateway = IPAddress.Parse(value);
                    }
                    else if (responseData[0].Trim() == HicpString.IsDHCPEnabledString)
                    {
                        // The DHCP and password flags are true when the value contains the On
                        // string anywhere, not only on an exact match.
                        this.IsDHCPEnabled = value.Contains(HicpString.OnString);
                    }
                    else if (responseData[0].Trim() == HicpString.IsPasswordEnabledString)
                    {
                        this.IsPasswordEnabled = value.Contains(HicpString.OnString);
                    }
                    else if (responseData[0].Trim() == HicpString.HostNameString)
                    {
                        this.HostName = value;
                    }
                    else if (responseData[0].Trim() == HicpString.Dns1String)
                    {
                        this.Dns1 = IPAddress.Parse(value);
                    }
                    else if (responseData[0].Trim() == HicpString.Dns2String)
                    {
                        this.Dns2 = IPAddress.Parse(value);
                    }
                }
            }
            catch
            {
                // Version and IPAddress parsing throw on malformed text. That marks the whole
                // response invalid, but the loop keeps going, so later fields are still parsed and
                // earlier ones keep their values.
                LoggingManager.LogDebug("Response data was not valid");
                this.IsDataValid = false;
            }
        }
    }
}
