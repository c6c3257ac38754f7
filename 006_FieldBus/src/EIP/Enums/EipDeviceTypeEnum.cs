/*
 * Device-type codes with explicit int values, so a raw number from a device can be cast straight
 * to a name; pairs such as EncoderOld (8) and Encoder (34) are separate values that must each be
 * handled.
 */
namespace FieldBus.EIP.Enums
{
    public enum EipDeviceTypeEnum : int
    {
        GenericDeviceOld = 0,
        ControlStationOld = 1,
        AcDriveDevice = 2,
        MotorOverload = 3,
        LimitSwitch = 4,
        InductiveProximitySwitch = 5,
        PhotoelectricSensor = 6,
        GeneralPurposeDiscreteIO = 7,
        EncoderOld = 8,
        Resolver = 9,
        GeneralPurposeAnalogIOOld = 10,
        /// <summary>
        /// No member has the value 11 or 15, so casting either number gives an unnamed value rather
        /// than Unknown.
        /// </summary>
        CommunicationsAdapter = 12,
        BarcodeScannerOld = 13,
        PLC = 14,
        PositionController = 16,
        WeighScaleOld = 17,
        MessageDisplayOld = 18,
        DcDrive = 19,
        ServoDrivesOld = 20,
        Contactor = 21,
        MotorStarter = 22,
        SoftstartStarter = 23,
        HumanMachineInterface = 24,
        PneumaticValveOld = 25,
        MassFlowController = 26,
        PneumaticValve = 27,
        VacuumPressureGauge = 28,
        ProcessControlValve = 29,
        ResidualGasAnalyzer = 30,
        DcPowerGenerator = 31,
        RfPowerGenerator = 32,
        TurbomolecularVacuumPump = 33,
        Encoder = 34,
        SafetyDiscreteIODevice = 35,
        FluidFlowController = 36,
        CIPMotionDrive = 37,
        CompoNetRepeater = 38,
        MassFlowControllerEnhanced = 39,
        CIPModbusDevice = 40,
        CIPModbusTranslator = 41,
        SafetyAnalogIODevice = 42,
        GenericDevicekeyable = 43,
        ManagedEthernetSwitch = 44,
        CIPMotionSafetyDriveDevice = 45,
        SafetyDriveDevice = 46,
        CIPMotionEncoder = 47,
        CIPMotionConverter = 48,
        CIPMotionIO = 49,
        ControlNetPhysicalLayerComponent = 50,
        CircuitBreaker = 51,
        HARTDevice = 52,
        CIPHARTTranslator = 53,
        IOLinkMaster = 54,
        OperatorInterfaceComponent = 55,
        /// <summary>
        /// 200 stands apart from the consecutive run that ends at 55, so range checks over the
        /// codes must allow for it.
        /// </summary>
        EmbeddedComponent = 200,
        /// <summary>
        /// Unknown sits at int.MaxValue so it cannot collide with any listed code; casting an
        /// unlisted number never yields it, so it has to be assigned explicitly.
        /// </summary>
        Unknown = int.MaxValue
    }
}
