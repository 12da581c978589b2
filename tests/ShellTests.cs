/*
 * Runs the shell's startup steps in a fresh temporary folder per test, builds plug-in dlls from
 * source at run time, and checks what AppRuntime, PluginService, ConfigService and
 * EntityCreatorFactory leave behind. Each test calls Layout before Init, and PreparePlugins only
 * after Init. Services registered beforehand are returned by GetService without any folder scan.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using Telredor.AppFx;
using Telredor.AppFx.Services;
using Telredor.AppFx.Shell;
using Telredor.TT;
using Xunit;

// AppRuntime and PluginService are static, and the tests move the current folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telredor.AppFx.Tests
{
    public class ShellTests
    {
        /// <summary>
        /// Makes a new folder the current one, with service (holding the shell's own services),
        /// library and plugin in it.
        /// </summary>
        private static void Layout()
        {
            // A new GUID-named folder each time keeps tests from seeing each other's files; every
            // relative path after this resolves inside it.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Directory.CreateDirectory("library");
            Directory.CreateDirectory("plugin");
            Directory.CreateDirectory("service");
            // With this copy in the service folder, FindService can locate LogService when
            // GetService<ILogService> is called.
            File.Copy(typeof(LogService).Assembly.Location, "service/Telredor.AppFx.Services.dll");
        }

        /// <summary>
        /// Init, then the plugin folder as a full path: GetAssmebly joins a relative one onto
        /// Application.StartupPath, which under the test host is the SDK's own folder.
        /// </summary>
        private static void Init()
        {
            AppRuntime.Init();
            AppRuntime.m_pluginPath = Path.GetFullPath("plugin");
        }

        private static void Compile(string path, string code, params string[] references)
        {
            CompilerParameters options = new CompilerParameters(references, Path.GetFullPath(path));
            // The shell assembly is referenced and a using is put in front of the source, so the
            // source can name IPlugin unqualified.
            options.ReferencedAssemblies.Add(typeof(IPlugin).Assembly.Location);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, "using Telredor.AppFx; " + code);
            Assert.False(results.Errors.HasErrors);
        }

        [Fact]
        public void InitNeedsServiceAndLibraryFoldersAndPreparePluginsThePluginFolder()
        {
            Layout();
            Directory.Delete("library");
            // Assert.Throws wants the exact type: the fatal subclass here for a missing library or
            // service folder, and the plain WelnenixException at the end for the missing plugin
            // folder.
            Assert.Throws<WelnenixFatalException>(() => AppRuntime.Init());
            Directory.Delete("service", true);
            Directory.CreateDirectory("library");
            Assert.Throws<WelnenixFatalException>(() => AppRuntime.Init());
            Directory.CreateDirectory("service");
            Directory.Delete("plugin");
            File.WriteAllText("service/Log.dll", "");
            File.WriteAllText("service/readme.txt", "");
            File.WriteAllText("library/Skin.DLL", "");

            AppRuntime.Init();

            // Only .dll files count, whatever the letter case of the extension, so readme.txt is
            // left out; service names come before library ones.
            Assert.Equal(new[] { "Log.dll", "Skin.DLL" }, AppRuntime.m_systemDll);
            WelnenixException exp = Assert.Throws<WelnenixException>(() => AppRuntime.PreparePlugins());
            Assert.Equal(ExpCode.SystemFileNotFound, exp.ErrorCode);
        }

        [Fact]
        public void PreparePluginsRegistersPublicPluginTypesButNoneNamedLikeASystemDll()
        {
            Layout();
            // Desk.dll gives two public plug-ins; Hidden is not public and Other does not
            // implement IPlugin, so neither should be registered.
            Compile("plugin/Desk.dll",
                    "public class MainFrame : IPlugin { } public class Quote : IPlugin { } class Hidden : IPlugin { } public class Other { }");
            Compile("plugin/Shadowed.dll", "public class Shadow : IPlugin { }");
            // A service dll with the same file name makes Shadowed.dll a system dll, which
            // PreparePlugins skips in the plugin folder.
            File.Copy("plugin/Shadowed.dll", "service/Shadowed.dll");

            Init();
            AppRuntime.PreparePlugins();

            Assert.Equal("Quote", PluginService.Instance.GetPlugin("Quote").GetType().Name);
            Assert.Equal("MainFrame", PluginService.Instance.MainFrame.GetType().Name);
            Assert.Null(PluginService.Instance.GetPlugin("Hidden"));
            Assert.Null(PluginService.Instance.GetPlugin("Other"));
            Assert.Null(PluginService.Instance.GetPlugin("Shadow"));
        }

        [Fact]
        public void APluginWhoseTypesCannotLoadIsLoggedAndTheOthersStillLoad()
        {
            Layout();
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll");
            // Base is built outside every shell folder, so Broken's base type can't be found when
            // the shell loads Broken.dll's types.
            Compile(missing, "public class Base { }");
            Compile("plugin/Broken.dll", "public class Broken : Base, IPlugin { }", missing);
            Compile("plugin/Sound.dll", "public class Sound : IPlugin { }");

            Init();
            AppRuntime.StartServices();
            AppRuntime.PreparePlugins();

            Assert.IsType<LogService>(PluginService.Instance.GetService<ILogService>());
            // The warning names the failing dll, and Sound.dll, loaded on its own, still yields a
            // plug-in.
            Assert.Contains(" WARN ", File.ReadAllText("log.txt"));
            Assert.Contains("Broken", File.ReadAllText("log.txt"));
            Assert.NotNull(PluginService.Instance.GetPlugin("Sound"));
        }

        private class Auth : IAuthService
        {
            /// <summary>
            /// Decides what Login returns, so one instance can first refuse sign-in and then accept
            /// it.
            /// </summary>
            public bool Accept;
            public void Prepare() { }
            public bool Login() { return Accept; }
        }

        private class Config : IConfigService
        {
            /// <summary>
            /// Counts Shutdown calls, so a test can tell whether Main got past sign-in.
            /// </summary>
            public int Shutdowns;
            public void Shutdown() { Shutdowns++; }
        }

        /// <summary>
        /// Waits for Main's preload worker too: two of them at once crash libgdiplus.
        /// </summary>
        private static void RunMain()
        {
            typeof(AppRuntime).Assembly.EntryPoint.Invoke(null, null);
            // Waits ten seconds at most and ignores the timeout result, so a worker still busy
            // after that is not reported.
            SpinWait.SpinUntil(() => !AppRuntime.m_background.IsBusy, 10000);
        }

        [Fact]
        public void MainRunsTheMainFrameOnlyAfterSignIn()
        {
            Layout();
            Auth auth = new Auth();
            Config config = new Config();
            PluginService.Instance.Register(typeof(IAuthService), auth);
            PluginService.Instance.Register(typeof(IConfigService), config);

            // Login returns false on this run, and the test expects Shutdown never to be called.
            RunMain();
            Assert.Equal(0, config.Shutdowns);

            auth.Accept = true;
            RunMain();
            Assert.Equal(1, config.Shutdowns);
        }

        [Fact]
        public void ConfigServiceWritesBackTheSettingsItRead()
        {
            Layout();
            // The line without '=' is dropped, and path=a=b is split at its first '=', which keeps
            // a=b as the value.
            File.WriteAllLines("config.ini", new[] { "server=localhost", "note", "path=a=b" });

            new ConfigService().Shutdown();

            Assert.Equal(new[] { "server=localhost", "path=a=b" }, File.ReadAllLines("config.ini"));
        }

        [Fact]
        public void EachModuleGetsItsOwnCreatorPair()
        {
            AppRuntime.PrepareEntityCreators();

            Assert.IsType<Creator_Biz_1003>(EntityCreatorFactory.Instance.GetEntityCreators(1003).Biz);
            Assert.IsType<Creator_Func_1003>(EntityCreatorFactory.Instance.GetEntityCreators(1003).Func);
            Assert.IsType<Creator_Biz_2007>(EntityCreatorFactory.Instance.GetEntityCreators(2007).Biz);
            Assert.IsType<Creator_Func_2007>(EntityCreatorFactory.Instance.GetEntityCreators(2007).Func);
            // A module ID with no registered pair gives null, not an exception.
            Assert.Null(EntityCreatorFactory.Instance.GetEntityCreators(9999));
        }
    }
}
