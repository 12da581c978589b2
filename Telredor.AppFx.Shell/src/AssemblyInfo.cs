using System.Reflection;

namespace Telredor.AppFx.Services
{
    public class AssemblyInfo
    {
        public string FullName { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// The simple name: what stands before the first comma of the full name.
        /// </summary>
        public static string GetDllName(string fullName)
        {
            return fullName.Split(',')[0];
        }

        public static string GetVersion(string fullName)
        {
            return new AssemblyName(fullName).Version.ToString();
        }
    }
}
