/*
 * Logging contract for warnings and errors; LogService appends each one to log.txt.
 */
using System;

namespace Telredor.AppFx.Services
{
    public interface ILogService
    {
        void Warn(string msg);
        void Error(string msg);
        void Error(Exception exp);
    }
}
