/*
 * Builds the action commands, which cover parameter sets, statistics reset and firmware
 * programming requests. The constructor is protected, so requests are made through the static
 * factories. Each one writes an ActionType byte and, except for ResetStatistics, one more byte
 * holding a parameter-set or device number. The reply echoes the action and carries a signed
 * status, where negative values mean failure.
 */
using System;

using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd31ActionSend : PayloadSend
    {
        /// <summary>
        /// The action byte is always the first byte of the payload; factories append their number
        /// afterwards through the same Writer.
        /// </summary>
        protected Cmd31ActionSend(ActionType action) : base(CommandId.Action) 
        {
            Writer.WriteEnum(action);
        }

        // Parameter Set Related:
        public static Cmd31ActionSend FactoryDefault()
        {
            // Parameter set 0 is the factory set for loading, while Save(0) means the current
            // parameters; the meaning of each number depends on the action byte.
            return Default(0);
        }

        public static Cmd31ActionSend UserDefault(bool includeFieldbusSettings)
        {
            // For example, true loads set 2 and false loads set 1.
            return Default(includeFieldbusSettings ? 2 : 1);
        }

        public static Cmd31ActionSend Default(int parameterSetNumber)
        {
            var act = new Cmd31ActionSend(ActionType.LoadParameterSet);
            // The number is written after the constructor's action byte, so the payload is the
            // action followed by the set number.
            act.Writer.WriteByte(parameterSetNumber);
            return act;
        }

        // Save
        public static Cmd31ActionSend SaveUserDefault()
        {
            // User defaults are set 1 for save and for clear as well as for load.
            return Save(1);
        }
        public static Cmd31ActionSend SaveCurrentParameters()
        {
            return Save(0);
        }
        public static Cmd31ActionSend Save(int parameterSetNumber)
        {
            var act = new Cmd31ActionSend(ActionType.SaveParameterSet);
            act.Writer.WriteByte(parameterSetNumber);
            return act;
        }

        //Clear
        public static Cmd31ActionSend ClearUserDefault()
        {
            return Clear(1);
        }
        public static Cmd31ActionSend Clear(int parameterSetNumber)
        {
            var act = new Cmd31ActionSend(ActionType.ClearParameterSet);
            act.Writer.WriteByte(parameterSetNumber);
            return act;
        }

        // Statistics
        public static Cmd31ActionSend ResetStatistics()
        {
            return new Cmd31ActionSend(ActionType.ResetStatistics);
        }
        
        public static Cmd31ActionSend ProgramDevice()
        {
            return Program(0);
        }

        public static Cmd31ActionSend ProgramPowerstage()
        {
            return Program(1);
        }

        public static Cmd31ActionSend ProgramBootLoader()
        {
            return Program(2);
        }

        /// <summary>
        /// The device byte is 0 for the device, 1 for the powerstage and 2 for the bootloader, as
        /// used by the three wrappers above.
        /// </summary>
        public static Cmd31ActionSend Program(int device)
        {
            var act = new Cmd31ActionSend(ActionType.FirmwareProgramRequest);
            act.Writer.WriteByte(device);
            return act;
        }
    }

    internal class Cmd31ActionReceive : PayloadReceive
    {
        public ActionType Action { get; private set; }
        public int Status { get; private set; }
        /// <summary>
        /// Status is a signed byte, so a reply byte of 0x80 becomes -128 and IsOk is false.
        /// </summary>
        public bool IsOk => Status >= 0;

        public Cmd31ActionReceive(byte[] payloadBytes) : base(payloadBytes) 
        { 
            Action = Reader.ReadEnumByte<ActionType>();
            Status = Reader.ReadSByte();
        }
    }
}
