using BelsaBex.Ots.Models;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// The list of recently opened files; the program supplies it.
    /// </summary>
    public interface IRecentFilesService
    {
        int MaxNumberOfSavedFiles { get; set; }

        bool IsHistoryEnabled { get; }

        void AddFile(string filePath);

        void RemoveFile(string filePath);

        void ClearFiles();

        string[] GetFiles(string filter = null);

        string GetDescription(string extension);

        FileType GetType(string extension);
    }
}
