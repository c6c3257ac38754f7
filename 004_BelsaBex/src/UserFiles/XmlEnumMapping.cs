/*
 * Declares the power unit and version display enumerations with explicit values; only PowerUnitXml
 * carries [Serializable].
 */
using System;

namespace BelsaBex.UserFiles
{

    [Serializable]
    public enum PowerUnitXml
    {
        Kw = 0,
        Hp = 1,
        Rfe = 2
    }

    public enum VersionDisplay
    {
        Legacy = 0,
        ThreePart = 1,
        FourPart = 2,
        Major = 3
    }


}
