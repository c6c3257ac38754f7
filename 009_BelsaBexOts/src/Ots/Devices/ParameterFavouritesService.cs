using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaBex.Ots.Devices.Services;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// Keeps the favourites of each drive type in a text file of the favourites folder, named
    /// after the drive type, one parameter id a line.
    /// </summary>
    public class ParameterFavouritesService : IParameterFavouritesService
    {
        private readonly string _favouritesPath;

        public ParameterFavouritesService(string favouritesPath)
        {
            _favouritesPath = favouritesPath;
        }

        public IEnumerable<string> GetFavourites(string driveTypeName)
        {
            var file = GetFilePath(driveTypeName);
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Length > 0).ToList() : new List<string>();
        }

        public void SaveFavourites(string driveTypeName, IEnumerable<string> parameterIds)
        {
            Directory.CreateDirectory(_favouritesPath);
            File.WriteAllLines(GetFilePath(driveTypeName), parameterIds);
        }

        private string GetFilePath(string driveTypeName)
        {
            var name = string.Concat(driveTypeName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return Path.Combine(_favouritesPath, name + ".txt");
        }
    }
}
