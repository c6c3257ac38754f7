/*
 * Message carrying an EthernetIPModule as its Value for messenger recipients.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using FieldBus.Modules;

namespace IxviVelStudio2.Messages;

public class EthernetModuleSender(EthernetIPModule module) : ValueChangedMessage<EthernetIPModule>(module);
