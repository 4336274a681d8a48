/*
 * Orders log entries by severity.
 */
namespace MMTransfer
{
    public enum LogLevel
    {
        /// <summary>
        /// Values rise with severity, so Error compares greater than Warning.
        /// </summary>
        Message=0,
        Warning=1,
        Error=2
    }
}
