/*
 * Entry point of the shell application. It records the base directory, installs handlers for
 * unhandled exceptions, and hands off to an already running copy of the same executable if one
 * exists. Otherwise it clears *.con files from the ConData folder, fetches services and runs the
 * AppRuntime steps Init, StartServices, PreparePlugins and PrepareEntityCreators in that order. It
 * then starts the background control warm-up and asks the auth service to log in; on success it
 * sets subsystem globals, runs the main frame and finally shuts the config service down. Errors at
 * each of these stages go through LogException, which logs them, exits on a WelnenixFatalException
 * and otherwise shows a message box.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Telredor.AppFx;
using Telredor.AppFx.Services;

using Telredor.TT;
using Telredor.TT.Model;
using DevExpress.XtraEditors;
using Telredor.AppFx.Win32;

namespace Telredor.AppFx.Shell
{
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    static class Program
    {
        public const string DEFAULT_SKIN_NAME   = "Office 2010 Black";
        public const string DEFAULT_ERROR_FORMAT = "应用程序发生异常。类型：{0}，描述：{1}";
        /// <summary>
        /// Shown when an unhandled-exception event carries no Exception object.
        /// </summary>
        public const string UNKNOWN_EXCEPTION_TEXT = "触发了捕捉未处理异常的事件，但异常对象为空。";

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        /* Services.
         * */
        private static ILogService LogSvc
        {
            get;
            set;
        }

        private static ITextService TextSvc
        {
            get;
            set;
        }

        private static IConfigService ConfSvc
        {
            get;
            set;
        }

        /// <summary>
        /// Finds another process with the same name and the same executable path, so a copy started
        /// from a different folder is not counted. Nor is a process this user cannot inspect, such as
        /// another user's copy, whose MainModule throws.
        /// </summary>
        private static Process RunningInstance()
        {

            Process ps = Process.GetCurrentProcess();
            Process[] selectNames = Process.GetProcessesByName(ps.ProcessName);
            // Leaves out the current process by its Id, and returns null when no other matching
            // copy exists.
            return selectNames.Where(pitem => pitem.Id != ps.Id).
                                        Where(pitem =>
                                        {
                                            try
                                            {
                                                return pitem.MainModule.FileName == ps.MainModule.FileName;
                                            }
                                            catch (Win32Exception)
                                            {
                                                return false;
                                            }
                                        }).FirstOrDefault();
        }

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            GlobalVars.IsRuntime = true;
            // Uses the working directory, not the executable's folder, so ConData below is created
            // where the process was started from.
            GlobalVars.AppBaseDirectory = Environment.CurrentDirectory + "\\";
            
            // Setup UI Exception Resolver.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomain_UnhandledException);
            // Routes UI-thread exceptions to Application_ThreadException instead of the default
            // dialog. WinForms only allows this call before any window is created, which is the
            // case at this point.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            Process RuningProcess = RunningInstance();
            if (RuningProcess != null)
            {
                // A cmdShow of 1 is SW_SHOWNORMAL, which restores the other copy's window if it is
                // minimized before it is brought to the front; this copy then exits.
                ShowWindowAsync(RuningProcess.MainWindowHandle, 1);
                SetForegroundWindow(RuningProcess.MainWindowHandle);
                return;
            }

            // Runs only after the single-instance check, so a second launch of the same executable
            // returns above without deleting files a running copy may use. The folder is created
            // if absent; otherwise its top-level *.con files are deleted.
            string conDataDirectry = GlobalVars.AppBaseDirectory + @"ConData\";
            DirectoryInfo din = new DirectoryInfo(conDataDirectry);
            if (!din.Exists)
            {
                din.Create();
            }
            else
            {
                foreach (FileInfo fi in din.GetFiles("*.con"))
                {
                    fi.Delete();
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // These services are fetched before AppRuntime.Init. While LogSvc is null, LogError
            // and LogException fall back to debug output.
            ConfSvc = PluginService.Instance.GetService<IConfigService>();
            LogSvc = PluginService.Instance.GetService<ILogService>();
            TextSvc = PluginService.Instance.GetService<ITextService>();

            PluginService.Instance.GetPlugin("Network");

            
            // Prepare position to load plugins.
            try
            {
                AppRuntime.Init();
                AppRuntime.StartServices();
                AppRuntime.PreparePlugins();
                AppRuntime.PrepareEntityCreators();

            }
            catch (Exception exp)
            {
                // A WelnenixFatalException exits the process inside LogException. Any other error
                // shows a message box and ends startup.
                LogException(exp);
                return;
            }
            // Reached only if all four steps succeeded, since m_background is created in Init.
            AppRuntime.m_background.RunWorkerAsync();

            #region Authorize
            IAuthService authSvc;
            try
            {               
                authSvc = PluginService.Instance.GetService<IAuthService>();
                authSvc.Prepare();
                // A refused login ends the message loop and returns before the main frame is
                // loaded.
                if (!authSvc.Login())
                {
                    Application.ExitThread();
                    Application.Exit();
                    return;
                }
            }
            catch (Exception exp)
            {
                LogException(exp);
                return;
            }
            #endregion

            
            //客户端类别，外部客户端
            GlobalVars.SubSystemEName = "TRADE";
            GlobalVars.SubSystemCode = "501";
            

            try
            {
                // Load blocks until the main form closes. The finally block then shuts the config
                // service down, after a normal close or a caught error.
                AppRuntime.Load();
            }catch(Exception exp)
            {
                LogException(exp);
            }
            finally
            {
                PluginService.Instance.GetService<IConfigService>().Shutdown();
            }
        }

        #region Exception Handlers.
        private static void LogError(string msg)
        {
            // Falls back to the debugger output when no log service is set; the message box is
            // shown either way.
            if (LogSvc == null)
            {
                Kernel.OutputDebugString(msg);
            }
            else
            {
                LogSvc.Error(msg);
            }

            XtraMessageBox.Show(msg, "未处理的错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static void LogException(Exception excp)
        {
            if (LogSvc == null)
            {
                Kernel.OutputDebugString(excp.ToString() + ": " +  excp.Message);
            }
            else
            {
                LogSvc.Error(excp);
            }

            // A fatal error ends the process with exit code 1 right after it is logged, so no
            // message box appears.
            if (excp is WelnenixFatalException)
            {
                Environment.Exit(1);
            }

            String msg = "";
            // Only a WelnenixException adds an error-code line; for example, code X with message m
            // gives the code line, a line break, then the message line.
            WelnenixException exp = excp as WelnenixException;
            if (exp != null)
            {
                msg += string.Format("错误代码：{0}", exp.ErrorCode);
            }

            msg += "\r\n错误消息：" + excp.Message;

            try
            {
                XtraMessageBox.Show(msg, "系统异常", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (ArgumentException)
            { }
        }

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // UI-thread exceptions arrive here; a null exception logs the fixed text instead.
            if (e.Exception == null)
            {
                LogError(UNKNOWN_EXCEPTION_TEXT);
                return;
            }
            LogException(e.Exception);
        }

        static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Exceptions from other threads arrive here. ExceptionObject may not be an Exception,
            // and that case logs the fixed text.
            Exception exp = e.ExceptionObject as Exception;
            if (exp == null)
            {
                LogError(UNKNOWN_EXCEPTION_TEXT);
                return;
            }
            LogException(exp);
        }
        #endregion
    }
}
