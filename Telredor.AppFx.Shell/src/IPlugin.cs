namespace Telredor.AppFx
{
    /// <summary>
    /// Implemented by every plug-in; AppRuntime matches it by its full name.
    /// </summary>
    public interface IPlugin
    {
    }
}
