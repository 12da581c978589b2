/*
 * Exception that carries an ExpCode with its message; ErrorCode is set only by the constructor.
 */
using System;

namespace Telredor.TT
{
    public class WelnenixException : Exception
    {
        public WelnenixException(ExpCode errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ExpCode ErrorCode
        {
            get;
            private set;
        }
    }
}
