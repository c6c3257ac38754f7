/*
 * Parameter payload tagged TypeNames.E, with a 256-byte default block.
 */
namespace BelsaBex.Nfc.OptistickSmart
{
    public class NdefDataE : ParameterNdefData
    {
        public NdefDataE()
        {
            NdefTypeName = TypeNames.E;
        }
    }
}
