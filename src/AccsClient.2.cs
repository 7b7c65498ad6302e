/*
 * Defines a connection-checking channel that publishes text or bytes per transaction id, and
 * console interaction states.
 */
namespace DRAVEVIA.CIU.Contexts
{
    public interface IPublishChannel
    {
        bool IsConnected();

        void Publish(string transId, string message);

        void Publish(string transId, byte[] message);
    }

    public enum ConsoleInteractionStatus { Null,  Initialized, Working, Released, Exception }
}
