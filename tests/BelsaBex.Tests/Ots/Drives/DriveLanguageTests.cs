/*
 * Makes a virtual P3 drive from the shipped database and switches its language, checking which
 * descriptions change and which notices go out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using Xunit;

namespace BelsaBex.Tests.Ots.Drives
{
    /// <summary>
    /// A drive's texts in the language the program's views give it, from the shipped database.
    /// </summary>
    public class DriveLanguageTests
    {
        [Fact]
        public void DefinitionTextsFollowTheDrivesLanguageAndFallBackToEnglish()
        {
            var repro = new DriveDefinitionRepro(Path.Combine(AppContext.BaseDirectory, "Databases"));
            var definition = repro.GetDefinition(0x3000, new IdlVersion("25.1.7"));
            var drive = DriveFactory.CreateFromVirtualDrive(null, new LuaServiceFactory().GetNewService(true), definition, "P3", repro.GetRating(definition, 0x0101), "Rig");
            var accel = drive.ParameterManager.GetParameter("AccelTime");
            var announced = new List<string>();
            accel.PropertyChanged += (_, e) => announced.Add(e.PropertyName);
            int raised = 0;
            drive.DriveControl.CultureChanged += (_, _) => raised++;

            drive.UpdateLanguage("de");

            // AccelTime has a German text; MaxSpeed has none and keeps its English one.
            Assert.Equal(("Beschleunigungszeit", "Maximum speed limit"), (accel.Description, drive.ParameterManager.GetParameter("MaxSpeed").Description));
            // A single PropertyChanged with an empty name, the usual signal that every property
            // may have changed, replaces one notice per property. CultureChanged fires once.
            Assert.Equal(new[] { string.Empty }, announced);
            Assert.Equal(1, raised);
            drive.UpdateLanguage("en");
            Assert.Equal("Acceleration ramp time", accel.Description);
        }
    }
}
