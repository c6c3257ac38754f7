/*
 * Turns fields of an EIP identity reply into display text for the device type, the state and the
 * vendor ID. Each method picks a localized resource string through a switch expression and appends
 * the raw number in brackets. Because of that suffix, the original value stays readable even when
 * the lookup falls to a default. The methods keep no state, share nothing and can be called in any
 * order.
 */
using FieldBus.EIP.Enums;
using IxviVelStudio2.Resources.Strings;

namespace IxviVelStudio2.Converters;

/// <summary>
/// Static helpers with no fields. Each input is matched only by the literal cases listed in its
/// switch, so a new device type, state or vendor needs a new arm here and a matching resource
/// string.
/// </summary>
public static class EipStringConverter
{
    /// <summary>
    /// Converts the DeviceTypeInt from EIP Identity.
    /// </summary>
    public static string ConvertDeviceTypeIntToString(EipDeviceTypeEnum deviceType, int deviceTypeInt)
    {
        // Several enum members share one display string: PneumaticValveOld and PneumaticValve show
        // as PneumaticValve, EncoderOld and Encoder as Encoder, GenericDevicekeyable as GenericDevice. The text
        // is chosen from the enum value, while the hex suffix comes from the separate integer.
        string conversion = deviceType switch
        {
            EipDeviceTypeEnum.GenericDeviceOld => EipDeviceTypeStrings.GenericDevice,
            EipDeviceTypeEnum.ControlStationOld => EipDeviceTypeStrings.ControlStation,
            EipDeviceTypeEnum.AcDriveDevice => EipDeviceTypeStrings.AcDriveDevice,
            EipDeviceTypeEnum.MotorOverload => EipDeviceTypeStrings.MotorOverload,
            EipDeviceTypeEnum.LimitSwitch => EipDeviceTypeStrings.LimitSwitch,
            EipDeviceTypeEnum.InductiveProximitySwitch => EipDeviceTypeStrings.InductiveProximitySwitch,
            EipDeviceTypeEnum.PhotoelectricSensor => EipDeviceTypeStrings.PhotoelectricSensor,
            EipDeviceTypeEnum.GeneralPurposeDiscreteIO => EipDeviceTypeStrings.GeneralPurposeDiscreteIO,
            EipDeviceTypeEnum.EncoderOld => EipDeviceTypeStrings.Encoder,
            EipDeviceTypeEnum.Resolver => EipDeviceTypeStrings.Resolver,
            EipDeviceTypeEnum.GeneralPurposeAnalogIOOld => EipDeviceTypeStrings.GeneralPurposeAnalogIO,
            EipDeviceTypeEnum.CommunicationsAdapter => EipDeviceTypeStrings.CommunicationsAdapter,
            EipDeviceTypeEnum.BarcodeScannerOld => EipDeviceTypeStrings.BarcodeScanner,
            EipDeviceTypeEnum.PLC => EipDeviceTypeStrings.PLC,
            EipDeviceTypeEnum.PositionController => EipDeviceTypeStrings.PositionController,
            EipDeviceTypeEnum.WeighScaleOld => EipDeviceTypeStrings.WeighScale,
            EipDeviceTypeEnum.MessageDisplayOld => EipDeviceTypeStrings.MessageDisplay,
            EipDeviceTypeEnum.DcDrive => EipDeviceTypeStrings.DcDrive,
            EipDeviceTypeEnum.ServoDrivesOld => EipDeviceTypeStrings.ServoDrive,
            EipDeviceTypeEnum.Contactor => EipDeviceTypeStrings.Contactor,
            EipDeviceTypeEnum.MotorStarter => EipDeviceTypeStrings.MotorStarter,
            EipDeviceTypeEnum.SoftstartStarter => EipDeviceTypeStrings.SoftstartStarter,
            EipDeviceTypeEnum.HumanMachineInterface => EipDeviceTypeStrings.HumanMachineInterface,
            EipDeviceTypeEnum.PneumaticValveOld => EipDeviceTypeStrings.PneumaticValve,
            EipDeviceTypeEnum.MassFlowController => EipDeviceTypeStrings.MassFlowController,
            EipDeviceTypeEnum.PneumaticValve => EipDeviceTypeStrings.PneumaticValve,
            EipDeviceTypeEnum.VacuumPressureGauge => EipDeviceTypeStrings.VacuumPressureGauge,
            EipDeviceTypeEnum.ProcessControlValve => EipDeviceTypeStrings.ProcessControlValve,
            EipDeviceTypeEnum.ResidualGasAnalyzer => EipDeviceTypeStrings.ResidualGasAnalyzer,
            EipDeviceTypeEnum.DcPowerGenerator => EipDeviceTypeStrings.DcPowerGenerator,
            EipDeviceTypeEnum.RfPowerGenerator => EipDeviceTypeStrings.RfPowerGenerator,
            EipDeviceTypeEnum.TurbomolecularVacuumPump => EipDeviceTypeStrings.TurbomolecularVacuumPump,
            EipDeviceTypeEnum.Encoder => EipDeviceTypeStrings.Encoder,
            EipDeviceTypeEnum.SafetyDiscreteIODevice => EipDeviceTypeStrings.SafetyDiscreteIODevice,
            EipDeviceTypeEnum.FluidFlowController => EipDeviceTypeStrings.FluidFlowController,
            EipDeviceTypeEnum.CIPMotionDrive => EipDeviceTypeStrings.CIPMotionDrive,
            EipDeviceTypeEnum.CompoNetRepeater => EipDeviceTypeStrings.CompoNetRepeater,
            EipDeviceTypeEnum.MassFlowControllerEnhanced => EipDeviceTypeStrings.MassFlowControllerEnhanced,
            EipDeviceTypeEnum.CIPModbusDevice => EipDeviceTypeStrings.CIPModbusDevice,
            EipDeviceTypeEnum.CIPModbusTranslator => EipDeviceTypeStrings.CIPModbusTranslator,
            EipDeviceTypeEnum.SafetyAnalogIODevice => EipDeviceTypeStrings.SafetyAnalogIODevice,
            EipDeviceTypeEnum.GenericDevicekeyable => EipDeviceTypeStrings.GenericDevice,
            EipDeviceTypeEnum.ManagedEthernetSwitch => EipDeviceTypeStrings.ManagedEthernetSwitch,
            EipDeviceTypeEnum.CIPMotionSafetyDriveDevice => EipDeviceTypeStrings.CIPMotionSafetyDriveDevice,
            EipDeviceTypeEnum.SafetyDriveDevice => EipDeviceTypeStrings.SafetyDriveDevice,
            EipDeviceTypeEnum.CIPMotionEncoder => EipDeviceTypeStrings.CIPMotionEncoder,
            EipDeviceTypeEnum.CIPMotionConverter => EipDeviceTypeStrings.CIPMotionConverter,
            EipDeviceTypeEnum.CIPMotionIO => EipDeviceTypeStrings.CIPMotionIO,
            EipDeviceTypeEnum.ControlNetPhysicalLayerComponent => EipDeviceTypeStrings.ControlNetPhysicalLayerComponent,
            EipDeviceTypeEnum.CircuitBreaker => EipDeviceTypeStrings.CircuitBreaker,
            EipDeviceTypeEnum.HARTDevice => EipDeviceTypeStrings.HARTDevice,
            EipDeviceTypeEnum.CIPHARTTranslator => EipDeviceTypeStrings.CIPHARTTranslator,
            EipDeviceTypeEnum.IOLinkMaster => EipDeviceTypeStrings.IOLinkMaster,
            EipDeviceTypeEnum.OperatorInterfaceComponent => EipDeviceTypeStrings.OperatorInterfaceComponent,
            EipDeviceTypeEnum.EmbeddedComponent => EipDeviceTypeStrings.EmbeddedComponent,
            _ => EipDeviceTypeStrings.Unknown,
        };

        // Any enum value without an arm, including a number cast to the enum that has no named
        // member, falls to the Unknown text, but the integer still shows the raw code. X2 pads to
        // at least two uppercase hex digits and never truncates: 12 gives "(0x0C)", 300 gives
        // "(0x12C)", and -1 gives "(0xFFFFFFFF)".
        return conversion + " (0x" + deviceTypeInt.ToString("X2") + ")";
    }

    /// <summary>
    /// Converts the State (Int) from the EIP Identity.
    /// </summary>
    public static string ConvertStateIntToString(int state)
    {
        // Only 0 to 5 and 255 have their own text. Every other value, negative ones included, maps
        // to the shared StateOther string, so 6 and 254 read the same apart from their hex suffix.
        // The int is taken as it is, and nothing limits it to a byte.
        string conversion = state switch
        {
            0 => EipIdentityStates.State0,
            1 => EipIdentityStates.State1,
            2 => EipIdentityStates.State2,
            3 => EipIdentityStates.State3,
            4 => EipIdentityStates.State4,
            5 => EipIdentityStates.State5,
            255 => EipIdentityStates.State255,
            _ => EipIdentityStates.StateOther,
        };

        // Same hex suffix as the device type: 255 gives "(0xFF)" and 3 gives "(0x03)".
        return conversion + " (0x" + state.ToString("X2") + ")";
    }

    /// <summary>
    /// Converts the VendorId from EIP Identity
    /// </summary>
    public static string ConvertVendorIdToString(int vendorId)
    {
        // Several IDs map to the same vendor on purpose, as the resource names show for Dallatia, TORRELIO
        // and ABB. An unlisted ID yields an empty string, which the return below treats as "no
        // name".
        string vendorIdName = vendorId switch
        {
            1391 => EipVendorId.Vendor_1391_Elrivia,
            972 => EipVendorId.Vendor_0972_Dallatia,
            68 => EipVendorId.Vendor_0068_Dallatia,
            248 => EipVendorId.Vendor_0248_Dallatia,
            90 => EipVendorId.Vendor_0090_TORRELIO,
            1289 => EipVendorId.Vendor_1289_TORRELIO,
            315 => EipVendorId.Vendor_0315_SEW,
            373 => EipVendorId.Vendor_0373_Sumitomo,
            1285 => EipVendorId.Vendor_1285_Codesys,
            1 => EipVendorId.Vendor_0001_Rockwell,
            46 => EipVendorId.Vendor_0046_ABB,
            75 => EipVendorId.Vendor_0075_ABB,
            8 => EipVendorId.Vendor_0008_Molex,
            _ => string.Empty
        };
        // Unlike the two methods above, the vendor ID is printed in decimal, not hex. A listed ID
        // such as 1 gives the resource text followed by " (1)", while an unlisted ID such as 999
        // gives just "999". A listed ID whose resource string is empty also falls back to the bare
        // number.
        return !string.IsNullOrEmpty(vendorIdName) ? vendorIdName + " (" + vendorId + ")" : $"{vendorId}";
    }
}
