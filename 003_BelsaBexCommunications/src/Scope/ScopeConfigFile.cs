using BelsaBex.Communications.Parameters;
using System;
using System.IO;
using System.Linq;

namespace BelsaBex.Communications.Scope;

/// <summary>
/// Holds the settings used to build the capture configuration message sent to a drive.
/// </summary>
public class ScopeConfigFile
{
    public uint SamplePeriod { get; set; }

    public byte CaptureMode { get; set; }
    public ushort PreTriggerPerCent { get; set; }

    public DriveTriggerSource TriggerSource { get; set; }

    public byte TriggerDigitalInput { get; set; }

    public byte TriggerChannelNumber { get; set; }

    public ushort TriggerParameterId { get; set; }
    public uint TriggerLevel { get; set; }
    public byte TriggerSlope { get; set; }

    public byte TriggerTripCode { get; set; }

    /// <summary>
    /// The underlying byte values (None = 0 up to Parameter = 4) are written to the message as they
    /// stand. Reordering or inserting members changes what the drive receives.
    /// </summary>
    public enum DriveTriggerSource : byte
    {
        None,
        Channel,
        DigitalInput,
        Trip,
        Parameter,
    }

    /// <summary>
    /// Number of channels used. This is calculated from the IdlParameterObject entries in the
    /// <see cref="ChannelSources"/>array.
    /// </summary>
    private byte NumberOfChannels => ChannelSources == null ? (byte)0 : (byte)(ChannelSources.Count(c => c is IdlParameterObject) & 0xFF);

    /// <summary>
    /// A list of parameters added to the scope
    /// </summary>
    public ObjectIdentifier[] ChannelSources { get; set; }

    /// <summary>
    /// Builds a byte array that represents the message to return to the drive's configuration.
    /// </summary>
    internal byte[] BuildBytes()
    {
        // An empty array is allowed and yields a header with zero channels. Only null is rejected.
        if (ChannelSources == null)
        {
            throw new ArgumentException();
        }

        using var ms = new MemoryStream();
        using var writer = new BinaryWriter(ms);
        WriteScheme0(writer);

        return ms.ToArray();
    }

    private void WriteScheme0(BinaryWriter writer)
    {
        //Write the fixed header of the scheme
        //(total 32 bytes + 2 bytes per channel)
        const uint id = 0x434353;
        // Fixed part is 32 bytes. With three channels the length field is 32 + 2 * 3 = 38.
        const ushort header = 8 * 4;
        const ushort bytesPerChannel = 2;
        writer.Write(id);
        // header + bytesPerChannel * NumberOfChannels is an int expression, so the length is
        // written as four bytes, not as a ushort.
        writer.Write(header + bytesPerChannel * NumberOfChannels);

        //Write custom bytes
        writer.Write(SamplePeriod);
        writer.Write(CaptureMode);
        // Padding keeps the field layout fixed. Removing it shifts every following field.
        writer.Write((byte)0x00);
        writer.Write(PreTriggerPerCent);

        //Write trigger settings
        writer.Write((byte)TriggerSource);
        // The drive reads a single byte for either the channel number or the digital input number,
        // depending on the trigger source. Every other source writes zero.
        switch (TriggerSource)
        {
            case DriveTriggerSource.Channel:
                writer.Write(TriggerChannelNumber);
                break;
            case DriveTriggerSource.DigitalInput:
                writer.Write(TriggerDigitalInput);
                break;
            default:
                writer.Write((byte)0x00);
                break;
        }
        writer.Write(TriggerParameterId);
        writer.Write(TriggerLevel);
        writer.Write(TriggerSlope);
        writer.Write(TriggerTripCode);
        writer.Write((ushort)0x0);

        //Write channel information
        writer.Write(NumberOfChannels);
        writer.Write((byte)0x00);
        writer.Write((ushort)0x00);
        // Only IdlParameterObject entries are written and counted in NumberOfChannels. Any other
        // entry is skipped.
        foreach (var channel in ChannelSources)
        {
            if (channel is IdlParameterObject idlParameter)
            {
                // Group 5, parameter 12 gives 512. The result is truncated to 16 bits.
                var index = idlParameter.Group * 100 + idlParameter.Parameter;
                writer.Write((ushort)index);
            }
        }
    }
}
