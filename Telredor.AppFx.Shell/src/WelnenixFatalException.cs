namespace Telredor.TT
{
    /// <summary>
    /// An error the shell can't go on from: LogException ends the process with code 1.
    /// </summary>
    public class WelnenixFatalException : WelnenixException
    {
        public WelnenixFatalException(ExpCode errorCode, string message) : base(errorCode, message)
        {
        }
    }
}
