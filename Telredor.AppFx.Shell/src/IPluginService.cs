namespace Telredor.AppFx.Services
{
    /// <summary>
    /// What a plug-in fetches to reach the plugin service.
    /// </summary>
    public interface IPluginService
    {
        T GetService<T>();
        object GetPlugin(string name);
    }
}
