/*
 * Opens drives from parameter files, legacy parameter programs and the virtual set-up model
 * against a shared definition database, then checks what they show and how they save. Each test
 * instance has its own temporary folder for files and favourites, which Dispose removes. Open
 * writes XML there, reads it with FileService, makes the drive from the file's drive record and
 * then applies the file's values. Further tests cover favourites kept per drive type, parameter
 * search, and a compare with copy and undo.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BelsaBex.Communications.Enums;
using BelsaBex.DriveInstance;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Extensions;
using BelsaBex.Ots.Models;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Parameters.Compare;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Xunit;

namespace BelsaBex.Tests.Ots.Drives
{
    /// <summary>
    /// Drives opened from files and made virtual, as the program's project and set-up views do it,
    /// against the shipped database.
    /// </summary>
    public class DriveTests : IDisposable
    {
        /// <summary>
        /// Static, so the database folder is opened once for the class.
        /// </summary>
        private static readonly DriveDefinitionRepro Repro = new DriveDefinitionRepro(Path.Combine(AppContext.BaseDirectory, "Databases"));
        private readonly string _folder = Directory.CreateTempSubdirectory("drives").FullName;
        private readonly FileService _files = new FileService();
        private readonly ParameterFavouritesService _favourites;

        public DriveTests()
        {
            // Invariant culture makes displays read "40.0" regardless of the machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Favourites live in this instance's folder, so drives opened within one test share
            // them.
            _favourites = new ParameterFavouritesService(Path.Combine(_folder, "Favourites"));
        }

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Only P1-01's value varies between files: 400 shows as "40.0" and 300 as "30.0". P1-01's
        /// UserDefault and UserDescription are checked by the round trip and by search.
        /// </summary>
        private static string P3File(string maxSpeed) => $@"<ParamFile>
  <Brand>Test</Brand>
  <Drive><Generation>3</Generation><DatabaseVersion><Version>25.1.7</Version></DatabaseVersion>
    <SerialNumber>1234</SerialNumber><IdCode>0x3000</IdCode><RatingCode>0x0101</RatingCode><Address>3</Address><Name>Pump</Name></Drive>
  <Parameters>
    <Param Id=""P1-01""><UserDescription>Top speed</UserDescription><Value>{maxSpeed}</Value><UserDefault>500</UserDefault></Param>
    <Param Id=""P1-05""><Value>1</Value></Param>
  </Parameters>
</ParamFile>";

        /// <summary>
        /// As the project opens a parameter file: the drive from its record, then its values.
        /// </summary>
        private IDrive Open(string name, string xml)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, xml);
            // The record in file.Drive selects the definition and rating. Values are applied only
            // once the drive exists, and the path is set last.
            var file = _files.OpenParameterFileFromPath(path);
            var drive = DriveFactory.CreateFromFile(Repro, _favourites, new LuaServiceFactory().GetNewService(true), file.Drive);
            drive.ParameterManager.UpdateParametersFromFile(file);
            drive.ParameterFilePath = path;
            return drive;
        }

        [Fact]
        public void ParameterFileOpensAsDriveAndSavesBackEqual()
        {
            var drive = Open("pump.optiparam", P3File("400"));

            Assert.IsType<OptiDrive>(drive);
            Assert.Equal(("P3", "Pump", "1234", 3, DriveSource.File), (drive.DriveTypeName, drive.Name, drive.SerialNumber, drive.Generation, drive.DriveSource));
            Assert.Equal("FS 2 400V 3~ 2.2KW", drive.Rating.RatingString);
            Assert.Equal("40.0", drive.ParameterManager.FindDriveParameterById("P1-01").DisplayValue);
            Assert.Equal("Coast to stop", drive.ParameterManager.GetParameter("StopMode").DisplayValue);

            var saved = new ParameterFile { FilePath = Path.Combine(_folder, "saved.optiparam") };
            // Only P1-01 is listed as a watch parameter, and reopening the saved file gives back
            // that one id.
            saved.Save(drive, "Test", new[] { "P1-01" }, new string[0], new byte[] { 1, 2 });
            _files.SaveParameterFileToPath(saved);
            var reopened = Open("copy.optiparam", File.ReadAllText(saved.FilePath));

            Assert.Equal(drive.GetDriveRecord().Address, reopened.GetDriveRecord().Address);
            Assert.Equal((drive.Name, drive.SerialNumber, drive.Rating.Code, drive.DatabaseVersion.ToString()), (reopened.Name, reopened.SerialNumber, reopened.Rating.Code, reopened.DatabaseVersion.ToString()));
            // Every parameter's id, value, user default and user description must survive the save
            // and reopen.
            Assert.Equal(drive.ParameterManager.Parameters.Select(p => (p.ParameterId, p.ValueRaw.AsDecimal, p.UserDefaultRaw.AsDecimal, p.UserDescription)),
                reopened.ParameterManager.Parameters.Select(p => (p.ParameterId, p.ValueRaw.AsDecimal, p.UserDefaultRaw.AsDecimal, p.UserDescription)));
            Assert.Equal(new[] { "P1-01" }, _files.OpenParameterFileFromPath(saved.FilePath).WatchParameters);
        }

        [Fact]
        public void LegacyParameterProgramOpensAsLegacyDriveAndSavesBack()
        {
            var path = Path.Combine(_folder, "p2.opt");
            // Group 1 parameter 1 holds current 400 and user 450, read as P1-01 "40.0" with user
            // default 450. DriveSubCode 515 is 0x0203, the rating code asserted.
            File.WriteAllText(path, @"<ParamProgram xmlns=""http://www.elrivia.co.uk/ParamProgram.xsd"">
  <driveParameterSet><DriveType>P2</DriveType><DriveVersion>2.31</DriveVersion><DriveFileVersion>1</DriveFileVersion>
    <DriveCode>4096</DriveCode><DriveSubCode>515</DriveSubCode><DriveName>Fan</DriveName><DriveCompanyName>Test</DriveCompanyName><UserParamValid>true</UserParamValid>
    <RParam><groupNum>1</groupNum><paramNum>1</paramNum><currentValue>400</currentValue><userValue>450</userValue></RParam>
    <LParam><groupNum>1</groupNum><paramNum>12</paramNum><currentValue>1</currentValue><userValue>0</userValue></LParam>
  </driveParameterSet>
</ParamProgram>");
            var program = _files.OpenLegacyParameterFileFromPath(path);

            var drive = Assert.IsType<OptiDriveLegacy>(DriveFactory.CreateFromFile(Repro, _favourites, new LuaServiceFactory().GetNewService(true), program));
            Assert.Equal(("P2", OptiDriveType.P2, "Fan", 2, (ushort)0x0203), (drive.DriveTypeName, drive.DriveType, drive.Name, drive.Generation, drive.Rating.Code));
            var maxSpeed = drive.ParameterManager.FindDriveParameterById("P1-01");
            Assert.Equal(("40.0", 450), (maxSpeed.DisplayValue, maxSpeed.UserDefaultRaw.AsInt));
            Assert.Equal("Keypad forward only", drive.ParameterManager.GetParameter("ControlSource").DisplayValue);

            var saved = new ParamProgram { FilePath = Path.Combine(_folder, "saved.opt") };
            saved.Save(drive, "Test");
            _files.SaveParameterFileToPath(saved);
            var reopened = DriveFactory.CreateFromFile(Repro, _favourites, new LuaServiceFactory().GetNewService(true), _files.OpenLegacyParameterFileFromPath(saved.FilePath));
            Assert.Equal(drive.ParameterManager.Parameters.Select(p => (p.ParameterId, p.ValueRaw.AsDecimal, p.UserDefaultRaw.AsDecimal)),
                reopened.ParameterManager.Parameters.Select(p => (p.ParameterId, p.ValueRaw.AsDecimal, p.UserDefaultRaw.AsDecimal)));
        }

        [Fact]
        public void DriveTypeTheDatabaseLacksMakesNoDrive()
        {
            var lua = new LuaServiceFactory().GetNewService(true);
            // Neither id code is in the database, so no drive is made from either form.
            var record = new DriveRecord { Generation = 3, IdCode = 0x7777, DatabaseVersion = new IdlVersion("25.1.7", "") };
            var program = new ParamProgram { driveParameterSet = new DriveParamStore { DriveCode = 0x0777, DriveVersion = 2.31m } };

            // The project then throws UnknownDriveException.
            Assert.Null(DriveFactory.CreateFromFile(Repro, _favourites, lua, record));
            Assert.Null(DriveFactory.CreateFromFile(Repro, _favourites, lua, program));
        }

        [Fact]
        public void VirtualDriveFromTheSetUpChoices()
        {
            var model = new VirtualDriveSetupModel(Repro);
            // Two types are offered; Order sorts their names.
            Assert.Equal(["P2", "P3"], model.DriveTypes(OrderBy.DateOfCreation).Select(t => t.TypeName).Order());   // not the Ethernet option's
            var type = model.DriveTypes(OrderBy.DateOfCreation).Single(t => t.TypeName == "P3");
            var version = Assert.Single(model.GetAvailableVersions(type));
            // For P3 the true choice offers a single-phase 230 V supply and the false choice none.
            // Each later step offers exactly one choice.
            var voltage = model.GetVoltages(type, version, true).Single(v => v.Voltage == 230);
            Assert.True(voltage.IsSinglePhase);
            Assert.Empty(model.GetVoltages(type, version, false));
            var power = Assert.Single(model.GetPowers(type, version, true, voltage));
            var size = Assert.Single(model.GetSizes(type, version, voltage, power));
            var rating = model.GetSelectedDriveRating(type, version, true, voltage, power, size);
            // P3 has a current definition and no legacy one, while P2 is the other way round. The
            // legacy drive below is made without a Lua service.
            Assert.Null(model.GetLegacyDefinition(type, version));

            var drive = DriveFactory.CreateFromVirtualDrive(_favourites, new LuaServiceFactory().GetNewService(true), model.GetDefinition(type, version), type.TypeName, rating, "Test rig");

            Assert.IsType<OptiDrive>(drive);
            Assert.Equal(("Test rig", "FS 2 230V 1~ 2.2KW", DriveSource.Virtual), (drive.Name, drive.Rating.RatingString, drive.DriveSource));
            Assert.Equal("50.0", drive.ParameterManager.GetParameter("MaxSpeed").DisplayValue);

            var legacyType = model.DriveTypes(OrderBy.DateOfCreation).Single(t => t.TypeName == "P2");
            var legacyVersion = Assert.Single(model.GetAvailableVersions(legacyType));
            Assert.Null(model.GetDefinition(legacyType, legacyVersion));
            var legacyDefinition = model.GetLegacyDefinition(legacyType, legacyVersion);
            var legacyVoltage = Assert.Single(model.GetVoltages(legacyType, legacyVersion, false));
            var legacyPower = Assert.Single(model.GetPowers(legacyType, legacyVersion, false, legacyVoltage));
            // The legacy path takes the size as a plain number rather than from GetSizes.
            var legacyRating = model.GetSelectedDriveRating(legacyType, legacyVersion, false, legacyVoltage, legacyPower, 2);
            Assert.IsType<OptiDriveLegacy>(DriveFactory.CreateFromVirtualDrive(_favourites, null, legacyDefinition, "P2", legacyRating, "Fan"));
        }

        [Fact]
        public void FavouritesAreKeptForTheDriveType()
        {
            var drive = Open("a.optiparam", P3File("400"));
            // P1-03 is marked on the first drive only. The mark is stored through the shared
            // service and appears on the next drive of the same type.
            drive.ParameterManager.FindDriveParameterById("P1-03").IsUserFavorite = true;

            var other = Open("b.optiparam", P3File("300"));

            Assert.Equal(new[] { "P1-03" }, other.ParameterManager.Parameters.Where(p => p.IsUserFavorite).Select(p => p.ParameterId));
        }

        [Fact]
        public void SearchMatchesIdDescriptionAndUserDescription()
        {
            var parameters = Open("a.optiparam", P3File("400")).ParameterManager.Parameters;
            var search = new ParameterSearch();

            // "speed" matches by id, description or user description, while "top speed" matches
            // only P1-01, through the file's "Top speed". Adding "ramp" widens the match by P1-03.
            // With the third argument true, the speed matches narrow to P1-02.
            Assert.Equal(new[] { "P1-01", "P1-02", "P2-01" }, parameters.Where(p => search.ShowThisParameter(p, new[] { "speed" })).Select(p => p.ParameterId));
            Assert.Equal(new[] { "P1-01" }, parameters.Where(p => search.ShowThisParameter(p, new[] { "top speed" })).Select(p => p.ParameterId));
            Assert.Equal(new[] { "P1-01", "P1-02", "P1-03", "P2-01" }, parameters.Where(p => search.ShowThisParameter(p, new[] { "speed", "ramp" })).Select(p => p.ParameterId));
            Assert.Equal(new[] { "P1-02" }, parameters.Where(p => search.ShowThisParameter(p, new[] { "speed", "minimum" }, true)).Select(p => p.ParameterId));
        }

        [Fact]
        public void CompareCopiesADifferenceAcrossAndUndoesIt()
        {
            var left = Open("left.optiparam", P3File("400"));
            var right = Open("right.optiparam", P3File("300"));
            var comparisons = new ParameterComparisonCollection();
            var undo = new GenericUndoRedoManager<ComparisonStorage>();

            // The two files differ only in P1-01, 400 against 300.
            Assert.Equal(DriveCloneStatus.Ok, left.CheckForCompatiblity(right));
            comparisons.Update(left, right);
            comparisons.UpdateComparisonVisibility(ParameterDiffVisibility.OnlyParametersThatAreDifferent, false);
            // Reset stores the state before the copy as the undo baseline, and SaveState after the
            // copy makes the copy undoable.
            undo.Reset(comparisons.GetStorableData());
            var difference = Assert.Single(comparisons, c => c.IsVisible);
            Assert.Equal("P1-01", difference.LeftParameter.ParameterId);

            Assert.True(difference.CanCopyParameter());
            // Copying left to right sets the right drive's P1-01 to 40.0 and clears the
            // difference. Undo restores the right drive's 30.0 and leaves the left drive
            // untouched.
            Assert.True(difference.Copy(CopyDirection.LeftToRight));
            undo.SaveState(comparisons.GetStorableData());
            Assert.Equal("40.0", right.ParameterManager.FindDriveParameterById("P1-01").DisplayValue);
            Assert.False(difference.IsDifferent);

            comparisons.SetFromStorableData(undo.Undo());
            Assert.Equal("30.0", right.ParameterManager.FindDriveParameterById("P1-01").DisplayValue);
            Assert.Equal("40.0", left.ParameterManager.FindDriveParameterById("P1-01").DisplayValue);
        }
    }
}
