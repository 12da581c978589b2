using System;
using System.IO;

namespace Telredor.AppFx.Services
{
    /// <summary>
    /// Appends each entry as one line, with time, level and text, to log.txt in the current folder.
    /// </summary>
    public class LogService : ILogService
    {
        private const string LOG_FILE = "log.txt";

        public void Warn(string msg)
        {
            Write("WARN", msg);
        }

        public void Error(string msg)
        {
            Write("ERROR", msg);
        }

        public void Error(Exception exp)
        {
            Write("ERROR", exp.ToString());
        }

        private static void Write(string level, string msg)
        {
            File.AppendAllText(LOG_FILE, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, msg, Environment.NewLine));
        }
    }
}
