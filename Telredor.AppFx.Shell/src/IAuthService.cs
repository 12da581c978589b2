/*
 * Sign-in contract; the tests expect Main to go on only when Login returns true.
 */
namespace Telredor.AppFx.Services
{
    public interface IAuthService
    {
        void Prepare();
        bool Login();
    }
}
