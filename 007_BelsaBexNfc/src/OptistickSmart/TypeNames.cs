/*
 * Record type names for the payload classes; each class's constructor assigns one of these to its
 * NdefTypeName.
 */
namespace BelsaBex.Nfc.OptistickSmart
{
    public static class TypeNames
    {
        public const string Config = "tallevex-studio.com:DSStk_Cfg";
        public const string Pairing = "tallevex-studio.com:DSStk_PIN";
        public const string Eco = "tallevex-studio.com:DSStk_DtV";
        public const string E = "tallevex-studio.com:DSStk_DtE";
        public const string P = "tallevex-studio.com:DSStk_DtP";
        public const string Plc = "tallevex-studio.com:DSStk_PLC";
    }
}
