/*
 * Members each message supplies: wire bytes, command kind, challenge bytes update.
 */
namespace FieldBus.Torrelio
{
    internal interface IHicpMessage
    {
        public byte[] GetBytes();
        public TorrelioCommandEnum GetCommandId();
        void UpdateChallengeBytes(byte[] challengeBytes);
    }
}
