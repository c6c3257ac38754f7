using System.Collections.Generic;

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// The parameters the user marked as favourites, kept per drive type.
    /// </summary>
    public interface IParameterFavouritesService
    {
        /// <summary>
        /// The ids of the favourite parameters of a drive type; none when nothing is kept.
        /// </summary>
        IEnumerable<string> GetFavourites(string driveTypeName);

        void SaveFavourites(string driveTypeName, IEnumerable<string> parameterIds);
    }
}
