/*
 * Holds one message: its severity, a short text and longer details.
 */
namespace Cyriza.SystemMessages
{
    public class SystemMessage 
    {
        public SystemMessageType MessageType { get; set; }
        public string MessageText { get; set; }
        public string MessageDetails { get; set; }
    }
}
