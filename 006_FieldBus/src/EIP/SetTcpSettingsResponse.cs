/*
 * Reply to the settings write; all parsing is inherited unchanged from the single-attribute
 * response.
 */
using FieldBus.EIP.Enums;

namespace FieldBus.EIP
{
    internal class SetTcpSettingsResponse : GetSingleAttributeResponse
    {
        public SetTcpSettingsResponse(byte[] responseBytes) : base(responseBytes)
        {
        }
    }
}
