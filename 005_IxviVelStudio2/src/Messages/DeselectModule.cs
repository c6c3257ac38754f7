/*
 * Request message with a bool reply, carrying no other data.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace IxviVelStudio2.Messages;

public class DeselectModule : RequestMessage<bool>
{
    
}
