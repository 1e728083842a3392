/*
 * Severity of a SystemMessage. MainWindow writes ERROR for an error message.
 */
namespace Cyriza.SystemMessages
{
    public enum SystemMessageType
    {
        ErrorMessage,
        NoticeMessage,
        WarningMessage,

        ERROR = ErrorMessage
    }
}
