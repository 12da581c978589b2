/*
 * Error codes carried by WelnenixException; SystemFileNotFound is the only value.
 */
namespace Telredor.TT
{
    public enum ExpCode
    {
        SystemFileNotFound
    }
}
