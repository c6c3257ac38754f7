/*
 * Message carrying a single bool as its Value for messenger recipients.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using BelsaBex.FTDI;

namespace IxviVelStudio2.Messages;

public class IsScanAvailable(bool value) : ValueChangedMessage<bool>(value);
