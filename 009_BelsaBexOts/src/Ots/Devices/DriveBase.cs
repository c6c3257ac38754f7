using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using BelsaBex.Ots.Devices.Services;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// What the drives of every generation share: identity, rating and database from a file, a
    /// record or the virtual drive set-up, and the parameters built from the drive's definition.
    /// The user's favourite parameters are kept per drive type by the favourites service.
    /// </summary>
    public abstract partial class DriveBase : Device, IDrive
    {
        #region Fields
        private readonly IParameterFavouritesService _favourites;
        #endregion

        #region Events
        public event EventHandler<ParameterWriteFailedEventArgs> OnParameterWriteFailed;
        #endregion

        #region Constructor
        protected DriveBase(OptiDriveDefinition definition, Rating rating, string driveTypeName, ILuaService luaService, IParameterFavouritesService favourites, DriveSource source)
        {
            Definition = definition;
            Rating = rating;
            IdCode = definition.DriveIdCode;
            DriveTypeName = driveTypeName;
            DatabaseVersion = definition.DriveInformationDefinition.DatabaseVersion;
            DrivesActualDatabaseVersion = DatabaseVersion;
            DriveSource = source;
            _favourites = favourites;
            ParameterManager = new ParameterManager(definition, rating, luaService) { Device = this };

            var favouriteIds = new HashSet<string>(favourites?.GetFavourites(DriveTypeName) ?? Enumerable.Empty<string>());
            foreach (var parameter in ParameterManager.Parameters)
            {
                parameter.IsUserFavorite = favouriteIds.Contains(parameter.ParameterId);
                parameter.PropertyChanged += Parameter_PropertyChanged;
            }
        }
        #endregion

        #region Identity
        public string Name { get; set; } = string.Empty;

        public string GuidString { get; set; } = Guid.NewGuid().ToString();

        public string DriveTypeName { get; }

        public abstract OptiDriveType DriveType { get; }

        public ushort IdCode { get; }

        public string SerialNumber { get; internal set; } = string.Empty;

        public string ProductModelCode { get; internal set; } = string.Empty;

        public Rating Rating { get; }

        public abstract int Generation { get; }

        public IdlVersionXml DatabaseVersion { get; }

        public IdlVersionXml DrivesActualDatabaseVersion { get; internal set; }

        public IdlVersionXml IoVersion { get; internal set; } = new IdlVersionXml();

        public IdlVersionXml PowerVersion { get; internal set; } = new IdlVersionXml();

        public DriveSource DriveSource { get; }

        /// <summary>
        /// The drive's address on its network, as a file stores it.
        /// </summary>
        public int Address { get; internal set; } = 1;

        /// <summary>
        /// The power unit the drive shows its rating in.
        /// </summary>
        public PowerUnitXml PowerUnit { get; internal set; }

        public OptiDriveDefinition Definition { get; }

        public IEnumerable<Trip> Trips => Definition.DriveInformationDefinition.TripCodes ?? Array.Empty<Trip>();
        #endregion

        #region Parameters
        public IParameterManager ParameterManager { get; }

        public string ParameterFilePath { get; set; } = string.Empty;

        public string ScopeFilePath { get; set; } = string.Empty;

        /// <summary>
        /// The same drive type and database version are needed to take over parameters; a
        /// different rating is told apart, since its limits may differ.
        /// </summary>
        public DriveCloneStatus CheckForCompatiblity(IDrive other)
        {
            if (other == null || other.IdCode != IdCode)
            {
                return DriveCloneStatus.IncompatibleDriveTypes;
            }
            if (other.DatabaseVersion != DatabaseVersion)
            {
                return DriveCloneStatus.IncompatiableVersions;
            }
            if (other.Rating?.Code != Rating?.Code)
            {
                return DriveCloneStatus.NotSameRating;
            }
            return DriveCloneStatus.Ok;
        }

        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IParameter.IsUserFavorite))
            {
                _favourites?.SaveFavourites(DriveTypeName, ParameterManager.Parameters.Where(p => p.IsUserFavorite).Select(p => p.ParameterId));
            }
            // a value changed online goes to the drive; offline it stays marked until the drive goes online
            else if (e.PropertyName == nameof(IParameter.WriteRequired) && ((IParameter)sender).WriteRequired && OnlineMode == OnlineMode.Online)
            {
                _ = WriteParametersWhichRequireIt();
            }
        }
        #endregion

        public DriveRecord GetDriveRecord()
        {
            return new DriveRecord
            {
                Generation = Generation,
                IoVersion = IoVersion,
                PowerVersion = PowerVersion,
                DatabaseVersion = DatabaseVersion,
                DrivesActualDatabaseVersion = DrivesActualDatabaseVersion,
                ProductModelCode = ProductModelCode,
                SerialNumber = SerialNumber,
                IdCode = IdCode,
                RatingCode = Rating?.Code ?? 0,
                Address = Address,
                Name = Name,
                PowerUnit = PowerUnit
            };
        }

        public override string ToString() => $"{DriveTypeName} {Name}";
    }
}
