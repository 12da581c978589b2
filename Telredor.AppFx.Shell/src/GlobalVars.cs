/*
 * Static properties shared across the process; each holds its default, false or null, until
 * something sets it.
 */
namespace Telredor.TT.Model
{
    public static class GlobalVars
    {
        public static bool IsRuntime { get; set; }
        public static string AppBaseDirectory { get; set; }
        public static string SubSystemEName { get; set; }
        public static string SubSystemCode { get; set; }
    }
}
