using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telredor.AppFx.Services
{
    /// <summary>
    /// Holds the key=value settings of config.ini in the current folder, read when it is created;
    /// Shutdown writes them back.
    /// </summary>
    public class ConfigService : IConfigService
    {
        private const string CONFIG_FILE = "config.ini";

        private readonly Dictionary<string, string> m_settings = new Dictionary<string, string>();

        public ConfigService()
        {
            if (!File.Exists(CONFIG_FILE))
            {
                return;
            }

            foreach (string line in File.ReadAllLines(CONFIG_FILE))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                {
                    m_settings[line.Substring(0, i)] = line.Substring(i + 1);
                }
            }
        }

        public void Shutdown()
        {
            File.WriteAllLines(CONFIG_FILE, m_settings.Select(s => s.Key + "=" + s.Value));
        }
    }
}
