/*
 * Four command kinds for messages; an unset value reads as Scan.
 */
namespace FieldBus.Torrelio
{
    internal enum TorrelioCommandEnum
    {
        Scan,
        Configure,
        Wink,
        RequestSeed
    }
}
