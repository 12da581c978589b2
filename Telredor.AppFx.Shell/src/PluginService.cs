/*
 * Keeps three maps for the whole process through Instance: service objects by contract, plug-in
 * types by contract, and created plug-ins by class name. GetService fills the first map lazily
 * from the service folder. GetPlugin creates a plug-in from the IPlugin type list on its first
 * request and reuses that instance afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Telredor.AppFx.Shell;

namespace Telredor.AppFx.Services
{
    /// <summary>
    /// Holds the services and the plug-in types of the shell. A service not registered is looked
    /// for in the dlls of the service folder, once AppRuntime.Init has set it.
    /// </summary>
    public class PluginService : IPluginService
    {
        public static readonly PluginService Instance = new PluginService();

        private readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();
        private readonly Dictionary<Type, List<Type>> m_types = new Dictionary<Type, List<Type>>();
        private readonly Dictionary<string, object> m_plugins = new Dictionary<string, object>();
        private readonly List<AssemblyInfo> m_assemblyInfos = new List<AssemblyInfo>();

        public object MainFrame
        {
            get { return GetPlugin("MainFrame"); }
        }

        public void Register(Type contract, object service)
        {
            // Replaces any earlier service for the same contract; GetService also calls this to
            // cache what FindService created.
            m_services[contract] = service;
        }

        public void Register(Type contract, Type type, bool replace)
        {
            List<Type> types;
            // With replace true, or for a contract's first type, the list starts over; otherwise
            // the type is appended, even if it is already there.
            if (replace || !m_types.TryGetValue(contract, out types))
            {
                m_types[contract] = types = new List<Type>();
            }
            types.Add(type);
        }

        public void RegisterAssemblyInfo(AssemblyInfo info)
        {
            m_assemblyInfos.Add(info);
        }

        public T GetService<T>()
        {
            object service;
            // A failed scan is not cached, so each later call for that contract scans the folder
            // again.
            if (!m_services.TryGetValue(typeof(T), out service) && AppRuntime.m_servicePath != null)
            {
                service = FindService(typeof(T));
                if (service != null)
                {
                    Register(typeof(T), service);
                }
            }
            return (T)service;
        }

        /// <summary>
        /// The plug-in registered under IPlugin whose class name is name, created at the first ask.
        /// </summary>
        public object GetPlugin(string name)
        {
            object plugin;
            List<Type> types;
            if (!m_plugins.TryGetValue(name, out plugin) && m_types.TryGetValue(typeof(IPlugin), out types))
            {
                // Matches the simple class name only, so when two types share a name, the one
                // registered first wins.
                Type type = types.Find(t => t.Name == name);
                if (type != null)
                {
                    m_plugins[name] = plugin = Activator.CreateInstance(type);
                }
            }
            return plugin;
        }

        /// <summary>
        /// Returns an instance of the first public, concrete type that implements contract, taking
        /// dlls in the order GetFiles lists them. Creation needs a parameterless constructor, and
        /// null means no dll had such a type.
        /// </summary>
        private static object FindService(Type contract)
        {
            foreach (string file in Directory.GetFiles(AppRuntime.m_servicePath, "*.dll"))
            {
                Type type = Assembly.LoadFrom(file).GetTypes()
                                .FirstOrDefault(t => t.IsPublic && !t.IsAbstract && contract.IsAssignableFrom(t));
                if (type != null)
                {
                    return Activator.CreateInstance(type);
                }
            }
            return null;
        }
    }
}
