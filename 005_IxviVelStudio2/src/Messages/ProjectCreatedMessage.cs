/*
 * Message whose Value is an IDriveProject, passed to messenger recipients.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging.Messages;
using IxviVelStudio2.Project;

namespace IxviVelStudio2.Messages;

public class ProjectCreatedMessage(IDriveProject value) : ValueChangedMessage<IDriveProject>(value);
