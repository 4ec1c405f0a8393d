// Stand-in for iikoFront (the host): loads a plug-in as iikoFront does — hands it the host, creates its entry class, disposes it.
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using Resto.Front.Api;
using TerminalService.Sdk.Services;

namespace FrontHost.Front
{
    public sealed class PluginHost : IDisposable
    {
        private IFrontPluginEntry _entry;

        /// <summary>
        /// Sets <see cref="HostContext"/> and creates the public class of <paramref name="pluginAssembly"/> that implements
        /// <see cref="IFrontPluginEntry"/> with its parameterless constructor.
        /// </summary>
        /// <param name="configsDirectory">The plug-in's configuration folder.</param>
        public PluginHost(InMemoryFront front, string configsDirectory, Assembly pluginAssembly)
        {
            HostContext.Operations = front;
            HostContext.Notifications = front.Notifications;
            HostContext.Log = front.Log;
            HostContext.ConfigsDirectory = configsDirectory;

            Type[] types;
            try
            {
                types = pluginAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // types that do not load here (WPF off Windows) are not the entry class
                types = e.Types.Where(type => type != null).ToArray();
            }

            var entryType = types.Single(type => type.IsPublic && typeof(IFrontPluginEntry).IsAssignableFrom(type) && !type.IsAbstract);
            front.Write($"[front] loading plug-in {entryType.FullName}, config folder {configsDirectory}");
            _entry = (IFrontPluginEntry)Activator.CreateInstance(entryType);
            front.Write("[front] plug-in loaded");
        }

        /// <summary>
        /// The terminal service the plug-in's container holds, or <c>null</c>.
        /// </summary>
        public LocalTerminalService TerminalService => Plugin.Sdk.Wpf.PluginContext.Container?.ResolveOptional<LocalTerminalService>();

        public void Dispose()
        {
            _entry?.Dispose();
            _entry = null;
        }
    }
}
