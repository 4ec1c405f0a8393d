// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;

namespace Resto.Front.Api
{
    /// <summary>
    /// The interface of a plug-in's entry class. The host creates the class with its parameterless constructor
    /// after <see cref="HostContext"/> is set, and disposes it when it unloads the plug-in.
    /// </summary>
    public interface IFrontPluginEntry : IDisposable
    {
    }

    /// <summary>
    /// What the host hands a plug-in before it creates the entry class.
    /// </summary>
    public static class HostContext
    {
        public static IOperationService Operations { get; set; }

        public static INotificationService Notifications { get; set; }

        public static ILog Log { get; set; }

        /// <summary>
        /// The plug-in's configuration folder.
        /// </summary>
        public static string ConfigsDirectory { get; set; }
    }

    /// <summary>
    /// The host's log.
    /// </summary>
    public interface ILog
    {
        void Debug(string message);

        void Info(string message);

        void Warn(string message);

        void Error(string message);
    }
}
