// Stand-in for the sign-in service, which is not rebuilt here: it accepts every sign-in.
namespace Telredor.AppFx.Services
{
    public class AuthService : IAuthService
    {
        public void Prepare() { }

        public bool Login()
        {
            return true;
        }
    }
}
