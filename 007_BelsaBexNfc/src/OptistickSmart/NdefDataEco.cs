/*
 * Parameter payload tagged TypeNames.Eco, with a 640-byte default block.
 */
namespace BelsaBex.Nfc.OptistickSmart
{
    public class NdefDataEco : ParameterNdefData
    {
        public NdefDataEco()
        {
            NdefTypeName = TypeNames.Eco;
        }
    }
}
