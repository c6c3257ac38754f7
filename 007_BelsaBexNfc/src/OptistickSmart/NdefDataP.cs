/*
 * Parameter payload tagged TypeNames.P, with a 640-byte default block.
 */
namespace BelsaBex.Nfc.OptistickSmart
{
    public class NdefDataP : ParameterNdefData
    {
        public NdefDataP()
        {
            NdefTypeName = TypeNames.P;
        }
    }
}
