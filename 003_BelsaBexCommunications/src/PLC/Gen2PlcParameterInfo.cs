/*
 * Turns one PLC register read into typed PLC settings. The internal constructor copies or converts
 * each field of Gen2Cmd2EDataReadPlcRegisters. Parameters is not set here.
 */
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;
using BelsaBex.Communications.Parameters;
using System.Text;

namespace BelsaBex.Communications.PLC;

public class Gen2PlcParameterInfo
{
	public enum StringEncoding
	{
		Ascii,
		Unicode
	}

	public PlcParameterInformation[] Parameters { get; set; }

	public ushort UserId { get; }
	public byte DownloadCount { get; }
	public bool IsLocked { get; }
	public ushort DisplayLanguageIndex { get; }
	public decimal DisplayVersion { get; }
	public byte LanguageIndex { get; }
	public StringEncoding Encoding { get; }
	public bool ProgramWritesScopeIndexes { get; }

	internal Gen2PlcParameterInfo(Gen2Cmd2EDataReadPlcRegisters registerInfo)
	{
		UserId = registerInfo.PlcUserId;
		DownloadCount = (byte)registerInfo.PlcUpdateCounter;
		IsLocked = registerInfo.PlcLockCondition != 0;
		DisplayLanguageIndex = registerInfo.OledLanguageIndex;
		// The raw version is in hundredths, so a raw value of 123 gives 1.23.
		DisplayVersion = ((decimal)registerInfo.OledVersion / 100);
		// The language index is the high byte of PlcLanguageIndex, so 0x0382 gives 3.
		LanguageIndex = (byte)(registerInfo.PlcLanguageIndex >> 8);
		// Bit 0x80 selects value 1 (Unicode) and a clear bit selects 0 (Ascii). This depends on
		// the enum order.
		Encoding = (StringEncoding)(((registerInfo.PlcLanguageIndex & 128) == 128) ? 1 : 0);
		// Bit 0x02 of the same word sets this flag.
		ProgramWritesScopeIndexes = (registerInfo.PlcLanguageIndex & 2) == 2;
	}
}
