/*
 * Holds the most recent error as a function code, sub-code, SDK status and exception text.
 */
namespace MMTransfer
{
    public struct ErrorInfo
    {
        public FuncErrorCode m_FuncErrorLast;
        public SubErrorCode m_SubErrorLast;
        public Lmi3d.Zen.KStatus m_LastError;
        public string m_ExceptionMessageLast;
    }
}
