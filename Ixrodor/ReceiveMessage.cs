/*
 * Contract DataManager uses to check readiness and deliver lines or multi-line bodies.
 */
namespace Ixrodor
{
    public enum MessageType
    {
        System,
        Normal,
        Warning,
    }
    interface ReceiveMessage
    {
        bool ReadyToReceive { get; }
        void Receive(MessageType type, string line);
        void Receive(MessageType type, string[] body);
    }
}
