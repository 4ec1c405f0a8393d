/*
 * Plugin entry point that plugs FrontPlugin and GeneralConstantsService into the SDK's WPF base,
 * tags it with a license module id and turns on the message-queue connection.
 */
using System.Reflection;
using Autofac;
using Plugin.App.Services;
using Plugin.Sdk;
using Serilog;

namespace Plugin
{
    /// <inheritdoc />
    [Resto.Front.Api.Attributes.PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : EntryPointWpfV8<FrontPlugin, GeneralConstantsService>
    {
        /// <inheritdoc  />
        protected override LoggerConfiguration GetLoggerConfiguration()
        {
            // Returns a bare configuration, so no sinks or levels are added here.
            return new LoggerConfiguration();
        }

        /// <inheritdoc />
        public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            return base.PreBuild(builder, assembly);
        }

        /// <inheritdoc />
        protected override bool ConnectionWithMq => true;
    }
}
