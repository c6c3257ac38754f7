/*
 * Holds the LED and button control block, either parsed from received bytes or filled in by the
 * caller and serialised for sending. It has thirteen one-byte fields: a control state, then an
 * action, an LED action and an LED side for each of three buttons, then three Bluetooth LED
 * values. The parsing constructor and Serialise walk the fields in the same order. A new field
 * must therefore go in at the same position in both.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE901LedAndButtonControl : Gen2CmdE9Data, IGen2CmdE9SendData
    {
        public Gen2CmdE901LedAndButtonControl(byte[] dataBytes) : base(dataBytes)
        {
            ControlState = Reader.ReadByte();
            Button1Action = Reader.ReadByte();
            Button1LedAction = Reader.ReadByte();
            Button1LedSide = Reader.ReadByte();
            Button2Action = Reader.ReadByte();
            Button2LedAction = Reader.ReadByte();
            Button2LedSide = Reader.ReadByte();
            Button3Action = Reader.ReadByte();
            Button3LedAction = Reader.ReadByte();
            Button3LedSide = Reader.ReadByte();
            BluetoothLed1 = Reader.ReadByte();
            BluetoothLed2 = Reader.ReadByte();
            BluetoothLed3 = Reader.ReadByte();
        }

        /// <summary>
        /// Send-side constructor: it creates no reader, so every property starts at zero and should
        /// be set before Serialise is called.
        /// </summary>
        public Gen2CmdE901LedAndButtonControl()
        {
        }

        public int ControlState { get; set; }
        public int Button1Action { get; set; }
        public int Button1LedAction { get; set; }
        public int Button1LedSide { get; set; }
        public int Button2Action { get; set; }
        public int Button2LedAction { get; set; }
        public int Button2LedSide { get; set; }
        public int Button3Action { get; set; }
        public int Button3LedAction { get; set; }
        public int Button3LedSide { get; set; }
        public int BluetoothLed1 { get; set; }
        public int BluetoothLed2 { get; set; }
        public int BluetoothLed3 { get; set; }

        /// <summary>
        /// Writes the thirteen fields one byte each, in wire order, and returns the writer's bytes.
        /// </summary>
        public byte[] Serialise()
        {
            Writer.WriteByte(ControlState);
            Writer.WriteByte(Button1Action);
            Writer.WriteByte(Button1LedAction);
            Writer.WriteByte(Button1LedSide);
            Writer.WriteByte(Button2Action);
            Writer.WriteByte(Button2LedAction);
            Writer.WriteByte(Button2LedSide);
            Writer.WriteByte(Button3Action);
            Writer.WriteByte(Button3LedAction);
            Writer.WriteByte(Button3LedSide);
            Writer.WriteByte(BluetoothLed1);
            Writer.WriteByte(BluetoothLed2);
            Writer.WriteByte(BluetoothLed3);
            return Writer.Serialise();
        }
    }
}
