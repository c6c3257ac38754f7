/*
 * Event argument types that each carry one drive view, set by the constructor and held in a
 * settable property: one type for an added view, one for a removed view.
 */
using System;

namespace IxviVelStudio2.Project
{
    public class DriveAddedEventArgs : EventArgs
    {
        public DriveAddedEventArgs(IDriveView driveViewAdded)
        {
            DriveViewAdded = driveViewAdded;
        }

        public IDriveView DriveViewAdded { get; set; }
    }

    public class DriveRemovedEventArgs : EventArgs
    {
        public DriveRemovedEventArgs(IDriveView driveViewRemoved)
        {
            DriveViewRemoved = driveViewRemoved;
        }

        public IDriveView DriveViewRemoved { get; set; }
    }
}
