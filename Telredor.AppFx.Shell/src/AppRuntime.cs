/*
 * Startup runtime that finds plugin DLLs and prepares shared services for the shell. Init sets the
 * relative service, library and plugin folders and records the file name of every DLL in the
 * service and library folders. It also registers the plugin service with itself and builds a
 * background worker that warms up UI controls. StartServices then fetches the log, config and
 * message services. PreparePlugins lists DLLs in the plugin folder, skips any whose name matches a
 * recorded system DLL, loads the rest and registers each public type that implements IPlugin. The
 * calls must come in that order, because PreparePlugins reads the folders, the system list and the
 * log service that the two earlier steps set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using Telredor.AppFx.Services;
using Telredor.TT;

namespace Telredor.AppFx.Shell
{
    public static class AppRuntime
    {
        /// <summary>
        /// These folders are relative: the Directory calls below resolve them against the process's
        /// current directory, while GetAssmebly joins plugin file paths onto
        /// Application.StartupPath.
        /// </summary>
        internal const string PATH_PLUGIN   = "./plugin";
        internal const string PATH_SERVICE  = "./service";
        internal const string PATH_LIBRARY  = "./library";

        /* Error Format Text.
         * */
        internal const string ERROR_PATH_IS_INVALID = "不存在路径：{0}";

        /* Running time variables.
         * */
        internal static string      m_libraryPath;
        /// <summary>
        /// Holds IPlugin's full name so GetPluginTypes can match implementations by interface name
        /// rather than by Type identity.
        /// </summary>
        internal static string      m_pluginInterfaceName;
        internal static string      m_pluginPath;
        internal static string      m_servicePath;
        /// <summary>
        /// Holds file names with their extension, such as "Log.dll", taken from the service and
        /// library folders; GetAssemblys skips any plugin file whose name is equal to one of them,
        /// compared case-sensitively.
        /// </summary>
        internal static List<string> m_systemDll;

        internal static PluginService   m_pluginService;
        /// <summary>
        /// Created here in Init, but Program.Main only starts it after all four startup steps have
        /// succeeded.
        /// </summary>
        internal static BackgroundWorker m_background;

        /// <summary>
        ///  Initialize runtime variables and alloc memery for it.
        /// </summary>
        public static void Init()
        {
            m_pluginPath = PATH_PLUGIN;
            m_servicePath = PATH_SERVICE;
            m_libraryPath = PATH_LIBRARY;
            m_pluginInterfaceName = typeof(IPlugin).FullName;
            m_pluginService = PluginService.Instance;
            m_systemDll = new List<string>();

            SetSystemDll();

            // Makes the plugin service itself retrievable as an IPluginService from its own
            // registry.
            m_pluginService.Register(typeof(IPluginService), PluginService.Instance);

            m_background = new BackgroundWorker();
            // Runs on a worker thread once RunWorkerAsync is called. Reading Handle forces each
            // control to create its window, and the handle values are thrown away.
            m_background.DoWork += (s, e) =>
            {
                // 预加载绘图组件
                IntPtr handle;
                handle = new DevExpress.XtraEditors.SimpleButton().Handle;
                handle = new DevExpress.XtraGrid.GridControl().Handle;
                handle = new DevExpress.XtraVerticalGrid.VGridControl().Handle;
                handle = new DevExpress.XtraEditors.TextEdit().Handle;
                new DevExpress.XtraBars.BarManager();
                new DevExpress.XtraTabbedMdi.XtraTabbedMdiManager();
            };
        }

        /// <summary>
        /// Run the MainFrame.
        /// </summary>
        public static void Load()
        {
            // If MainFrame is null or not a Form, the cast yields null and Load returns at once
            // without starting a message loop.
            Form f = PluginService.Instance.MainFrame as Form;
            if (f != null)
            {
                // Blocks the calling thread until the main form closes.
                Application.Run(f);
            }
        }

        public static void PreparePlugins()
        {
            // GetPluginFiles throws when the plugin folder is missing; an empty folder, or one
            // without DLLs, simply ends preparation here.
            List<string> pluginFiles = GetPluginFiles();
            if (pluginFiles.Count < 1)
            {
                return;
            }

            // Every file may be dropped as a system DLL or as missing, which leaves no assemblies
            // to scan.
            List<Assembly> assemblys = GetAssemblys(pluginFiles);
            if (assemblys.Count < 1)
            {
                return;
            }

            List<Type> pluginTypes = GetPluginTypes(assemblys);
            ResisterPlugin(pluginTypes);
        }

        public static void PrepareEntityCreators()
        {
            // Each module ID gets one pair of creators, a Biz and a Func; the IDs are listed in no
            // sorted order.
            AddEntityCreator(1003, new Creator_Biz_1003(), new Creator_Func_1003());
            AddEntityCreator(1004, new Creator_Biz_1004(), new Creator_Func_1004());
            AddEntityCreator(4003, new Creator_Biz_4003(), new Creator_Func_4003());
            AddEntityCreator(2003, new Creator_Biz_2003(), new Creator_Func_2003());
            AddEntityCreator(1007, new Creator_Biz_1007(), new Creator_Func_1007());
            AddEntityCreator(2004, new Creator_Biz_2004(), new Creator_Func_2004());
            AddEntityCreator(1006, new Creator_Biz_1006(), new Creator_Func_1006());
            AddEntityCreator(1012, new Creator_Biz_1012(), new Creator_Func_1012());
            AddEntityCreator(1011, new Creator_Biz_1011(), new Creator_Func_1011());
            AddEntityCreator(1009, new Creator_Biz_1009(), new Creator_Func_1009());
            AddEntityCreator(1010, new Creator_Biz_1010(), new Creator_Func_1010());
            AddEntityCreator(3003, new Creator_Biz_3003(), new Creator_Func_3003());
            AddEntityCreator(1013, new Creator_Biz_1013(), new Creator_Func_1013());
            AddEntityCreator(1008, new Creator_Biz_1008(), new Creator_Func_1008());
            AddEntityCreator(1014, new Creator_Biz_1014(), new Creator_Func_1014());
            AddEntityCreator(1015, new Creator_Biz_1015(), new Creator_Func_1015());
            AddEntityCreator(2008, new Creator_Biz_2008(), new Creator_Func_2008());
            AddEntityCreator(2006, new Creator_Biz_2006(), new Creator_Func_2006());
            AddEntityCreator(2007, new Creator_Biz_2007(), new Creator_Func_2007());
        }

        /// <summary>
        /// Start services that had implemented all interfaces.
        /// </summary>
        public static void StartServices()
        {
            // LogSvc must be set before PreparePlugins runs, because GetPluginTypes writes its
            // warnings through it.
            LogSvc   = PluginService.Instance.GetService<ILogService>();
            ConfigSvc = PluginService.Instance.GetService<IConfigService>();
            MsgSvc = PluginService.Instance.GetService<IMessageService>();
        }

        #region Private 
        private static void AddEntityCreator(int moduleID, IEntityCreator biz, IEntityCreator func)
        {
            // Wraps the two creators in one EntityCreateors object so the factory keeps them
            // together under a single module ID.
            EntityCreatorFactory.Instance.AddEntityCreator(moduleID, new EntityCreatorFactory.EntityCreateors() { Biz = biz, Func = func });
        }

        private static Assembly GetAssmebly(string file)
        {
            // A path that no longer exists yields null, and GetAssemblys skips it without
            // registering anything.
            if (!File.Exists(file))
            {
                return null;
            }

            try
            {
                // file looks like "./plugin\x.dll", so this joins it onto StartupPath, as
                // LoadFile needs an absolute path.
                return Assembly.LoadFile(Path.Combine(Application.StartupPath, file));
            }
            catch (Exception exp)
            {
                // Rethrows as a plain Exception that carries only the message, so the original
                // type is lost. The error ends PreparePlugins and reaches Program's LogException
                // as a non-fatal error.
                throw new Exception(exp.Message);
            }
        }

        /// <summary>
        /// A missing service or library folder is fatal, and LogException exits the process. The
        /// plugin folder, by contrast, throws the non-fatal WelnenixException.
        /// </summary>
        private static void SetSystemDll()
        {
            if (!Directory.Exists(m_servicePath))
            {
                throw new WelnenixFatalException(ExpCode.SystemFileNotFound, 
                                            string.Format(ERROR_PATH_IS_INVALID, m_servicePath));
            }

            if (!Directory.Exists(m_libraryPath))
            {
                throw new WelnenixFatalException(ExpCode.SystemFileNotFound,
                                             string.Format(ERROR_PATH_IS_INVALID, m_libraryPath));
            }

            // Files from both folders are merged, and only names ending in .dll in any letter case
            // are kept, stored without their folder: "./service\Log.DLL" becomes "Log.DLL".
            string[] services = Directory.GetFiles(m_servicePath);
            string[] lib      = Directory.GetFiles(m_libraryPath);
            List<string> dll = new List<string>();
            dll.AddRange(services);
            dll.AddRange(lib);
            string suffix = ".dll";
            FileInfo f; 
            foreach (string file in dll)
            {
                if (file.ToLower().EndsWith(suffix))
                {
                    f = new FileInfo(file);
                    m_systemDll.Add(f.Name);
                }
            }
        }

        #region Services.
        /// <summary>
        /// Filled by StartServices; GetPluginTypes reads LogSvc.
        /// </summary>
        private static ILogService LogSvc
        {
            get;
            set;
        }

        private static IConfigService ConfigSvc
        {
            get;
            set;
        }
        private static IMessageService MsgSvc
        {
            get;
            set;
        }
        #endregion

        private static List<string> GetPluginFiles()
        {
            if (!Directory.Exists(m_pluginPath))
            {
                throw new WelnenixException(ExpCode.SystemFileNotFound,
                                        string.Format(ERROR_PATH_IS_INVALID, m_pluginPath));
            }

            // Only the top level of the folder is listed. Each match keeps its folder prefix, such
            // as "./plugin\x.dll", which GetAssmebly needs in order to find the file.
            string[] files = Directory.GetFiles(m_pluginPath);
            string suffix = ".dll";
            List<string> pluginFiles = new List<string>();

            foreach (string file in files)
            {
                if (file.ToLower().EndsWith(suffix))
                {
                    pluginFiles.Add(file);
                }
            }

            return pluginFiles;
        }

        private static List<Assembly> GetAssemblys(List<string> pluginFiles)
        {
            List<Assembly> assemblys = new List<Assembly>();
            Assembly ass;
            foreach (string file in pluginFiles)
            {
                FileInfo fileInfo = new FileInfo(file);
                // A plugin whose file name equals a service or library DLL name is not loaded from
                // the plugin folder; for example, "./plugin\Log.dll" is skipped when
                // "./service\Log.dll" exists.
                if (m_systemDll.Find(m => m == fileInfo.Name) == null)
                {
                    ass = GetAssmebly(file);
                    if (ass != null)
                    {
                        assemblys.Add(ass);
                        // Records each loaded assembly's name and version, both parsed from its
                        // full name, with the plugin service before its types are inspected.
                        m_pluginService.RegisterAssemblyInfo( new AssemblyInfo() 
                                                            {
                                                                FullName = AssemblyInfo.GetDllName(ass.FullName), 
                                                                Version = AssemblyInfo.GetVersion(ass.FullName) 
                                                            });
                    }
                }
            }

            return assemblys;
        }

        private static List<Type> GetPluginTypes(List<Assembly> assemblys)
        {
            List<Type> pluginTypes = new List<Type>();
            Type[] tps;
            foreach (Assembly assembly in assemblys)
            {
                // The array is reset for each assembly. If GetTypes throws, the assembly is logged
                // as a warning and skipped as a whole, so none of its types are registered.
                tps = new Type[]{};
                try
                {
                    tps = assembly.GetTypes();
                }
                catch (Exception exp)
                {
                    LogSvc.Warn(exp.Message + ": " + assembly.FullName);
                    continue;
                }
                
                foreach (Type type in tps)
                {
                    // A type qualifies when it implements an interface named with IPlugin's full
                    // name (matched case-sensitively) and is public at top level. Nested types
                    // report IsPublic as false and are left out.
                    if ((type.GetInterface(m_pluginInterfaceName, false) != null)
                        && type.IsPublic)
                    {
                        pluginTypes.Add(type);
                    }
                }
            }

            return pluginTypes;
        }

        private static void ResisterPlugin(List<Type> pluginTypes)
        {
            foreach (Type type in pluginTypes)
            {
                // Registers the type itself under IPlugin, passing false as the last argument for
                // every plugin.
                m_pluginService.Register(typeof(IPlugin), type, false);
            }
        }
        #endregion
    }
}
