namespace FieldBus.EIP
{
    /// <summary>
    /// Reads one attribute of the parameter object (class 0x0F); instance 0 addresses the class.
    /// </summary>
    internal class GetParamAttribute : GetSingleAttribute
    {
        public GetParamAttribute(uint sessionHandle, ushort instance, ushort attribute) : base(sessionHandle, 0x0F, instance, attribute)
        {
        }
    }

    internal class GetParamAttributeResponse : GetSingleAttributeResponse
    {
        public GetParamAttributeResponse(byte[] responseBytes) : base(responseBytes)
        {
        }
    }

    /// <summary>
    /// Reads one attribute of the assembly object (class 0x04); instance 0 addresses the class.
    /// </summary>
    internal class GetAssemblyAttribute : GetSingleAttribute
    {
        public GetAssemblyAttribute(uint sessionHandle, ushort instance, ushort attribute) : base(sessionHandle, 0x04, instance, attribute)
        {
        }
    }

    internal class GetAssemblyAttributeResponse : GetSingleAttributeResponse
    {
        public GetAssemblyAttributeResponse(byte[] responseBytes) : base(responseBytes)
        {
        }
    }

    /// <summary>
    /// Writes one attribute of a parameter object instance.
    /// </summary>
    internal class SetParamAttribute : SetSingleAttribute
    {
        public SetParamAttribute(uint sessionHandle, ushort instance, ushort attribute, byte[] data) : base(sessionHandle, 0x0F, instance, attribute, data)
        {
        }
    }

    /// <summary>
    /// Writes one attribute of an assembly object instance.
    /// </summary>
    internal class SetAssemblyAttribute : SetSingleAttribute
    {
        public SetAssemblyAttribute(uint sessionHandle, ushort instance, ushort attribute, byte[] data) : base(sessionHandle, 0x04, instance, attribute, data)
        {
        }
    }
}
