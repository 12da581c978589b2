/*
 * Settings contract; ConfigService's Shutdown writes its settings back to config.ini.
 */
namespace Telredor.AppFx.Services
{
    public interface IConfigService
    {
        void Shutdown();
    }
}
