/*
 * Request message with a bool reply and no payload of its own.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace IxviVelStudio2.Messages;

public class RescanRequest : RequestMessage<bool>
{
    
}
