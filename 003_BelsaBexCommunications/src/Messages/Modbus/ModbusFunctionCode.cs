namespace BelsaBex.Communications.Messages.Modbus;

/// <summary>
/// Values are the function code byte sent on the wire, so they must not be renumbered; 81 sits
/// outside the standard public codes.
/// </summary>
internal enum ModbusFunctionCode : byte
{
    ReadCoils = 1,
    ReadDiscreteInputs = 2,
    ReadHoldingRegisters = 3,
    ReadInputRegister = 4,
    WriteSingleCoil = 5,
    WriteSingleRegister = 6,
    WriteMultipleCoils = 15,
    WriteMultipleRegisters = 16,
    ReadDeviceIdentification = 43,

    /// <summary>
    /// Elrivia custom encoding to handle multi-byte packets over Modbus protocol.
    /// </summary>
    Elrivia = 81, // Dec 81 = 0x51h

    /// <summary>
    /// These diagnostic codes are listed out of numeric order, so code must not assume the
    /// declaration order follows the values.
    /// </summary>
    CommEventLog = 12,
    CommEventCounter = 11,
    ReadExceptionStatus = 7,
    Diagnostics = 8
}
