namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// The system clipboard; the program supplies it. Objects are stored under their type's name.
    /// </summary>
    public interface IClipboardService
    {
        void SetText(string text);

        void SetDataObject<T>(T data) where T : class;

        T GetDataObject<T>() where T : class;

        bool IsPasteAvailable<T>() where T : class;
    }
}
