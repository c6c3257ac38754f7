/*
 * Flag bits: Hicp | EthernetIp equals 3, meaning both; None is 0.
 */
using System;

namespace FieldBus.Modules
{
    [Flags]
    public enum ModuleTypes
    {
        None = 0,
        Hicp = 1,
        EthernetIp = 2,
    }
}
