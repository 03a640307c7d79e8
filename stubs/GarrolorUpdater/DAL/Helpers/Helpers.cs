// Stand-in for the updater library's helpers (no registry serves it).
using System.Reflection;
using GarrolorUpdater.Models;

namespace GarrolorUpdater.DAL.Helpers
{
    public static class Encryption
    {
        /// <summary>
        /// CodedHelper's scheme: anything else gives "".
        /// </summary>
        public static string Decrypt(string i_Text) => CodedHelper.Decrypt(i_Text);
    }

    public static class AssemblyInfoHelper
    {
        /// <summary>
        /// The entry assembly's build configuration, e.g. "Debug".
        /// </summary>
        public static string GetConfiguration() => Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration ?? string.Empty;
    }
}
