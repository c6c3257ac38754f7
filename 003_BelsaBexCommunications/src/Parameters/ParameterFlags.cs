/*
 * Bit flags describing a parameter's access and behaviour, packed into 16 bits.
 */
using System;

namespace BelsaBex.Communications.Parameters;

[Flags()]
public enum ParameterFlags : ushort
{
	//Basic
	None = 0x0000,
	Readable = 0x0001,
	Writeable = 0x0002,
	ReadWrite = Readable | Writeable,
	FixedValue = 0x0004,
	VariableRange = 0x0008,
	ReadOnlyWhenActive = 0x0010,

	//Advanced
	ReadWriteButReadOnlyWhenActive = ReadWrite | ReadOnlyWhenActive,
	NoClone = 0x0020,
	NoDefault = 0x0040,
	ReadOnlyWhenNoPowerStage = 0x0080,
	ActionedOnReset = 0x100,
	Hidden = 0x200,
	Volatile = 0x400,
	NoLock = 0x800,
	MinAccessLevelL2 = 0x1000,
	MinAccessLevelL3 = 0x2000,
	/// <summary>
	/// 0x3000 equals MinAccessLevelL2 | MinAccessLevelL3, so bits 12 and 13 form a two-bit level,
	/// and HasFlag(MinAccessLevelL2) is also true for L4.
	/// </summary>
	MinAccessLevelL4 = 0x3000,
	ParameterActionedOnEvent = 0x4000
}
