/*
 * Creates drive projects from the service container and stamps their creation time in UTC. The
 * overload that takes drives fills the new project with drive views and opens the dashboard of the
 * first one.
 */
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Enums;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace IxviVelStudio2.Project
{
    public class DriveProjectFactory : IDriveProjectFactory
    {
        public DriveProjectFactory(IServiceProvider services)
        {
            Services = services;
        }

        private IServiceProvider Services { get; }


        /// <summary>
        /// Adds views directly to Drives rather than through AddNewDrive, so no DriveAdded event is
        /// raised and the drive language is not updated here. Online drives start connecting
        /// without being awaited.
        /// </summary>
        public IDriveProject Create(IEnumerable<IDrive> drives)
        {
            IDriveProject driveProject = Create();
            foreach (IDrive drive in drives)
            {
                IDriveView driveView = new DriveView(Services, drive, driveProject);
                if (drive.DriveSource == DriveSource.Online)
                {
                    driveView.GoOnline();
                }

                driveProject.Drives.Add(driveView);
            }

            // The dashboard opens once, for the first drive, and only if any drives were given.
            if (driveProject.Drives.Count > 0)
            {
                driveProject.Drives[0].Launcher.OpenDashBoard();
            }

            return driveProject;
        }

        /// <summary>
        /// The project instance comes from the container, and its creation time is set to the
        /// current UTC time.
        /// </summary>
        public IDriveProject Create()
        {
            IDriveProject driveProject = Services.GetRequiredService<IDriveProject>();
            driveProject.CreationDateTime = DateTime.UtcNow;
            return driveProject;
        }
    }
}
