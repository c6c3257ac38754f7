namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// The state of the modifier keys; the program supplies it.
    /// </summary>
    public interface IKeyBoardService
    {
        bool IsShiftKeyPressed { get; }

        bool IsControlKeyPressed { get; }
    }
}
