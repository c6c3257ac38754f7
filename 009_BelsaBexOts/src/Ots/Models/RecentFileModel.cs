using System;

namespace BelsaBex.Ots.Models
{
    /// <summary>
    /// One row of the recent files list.
    /// </summary>
    public class RecentFileModel
    {
        public RecentFileModel(string fileName, string description, string filePath, DateTime lastAccessed, FileType fileType)
        {
            FileName = fileName;
            Description = description;
            FilePath = filePath;
            LastAccessed = lastAccessed;
            FileType = fileType;
        }

        public string FileName { get; }

        public string Description { get; }

        public string FilePath { get; }

        /// <summary>
        /// DateTime.MinValue for a file that no longer exists.
        /// </summary>
        public DateTime LastAccessed { get; }

        public FileType FileType { get; }
    }
}
