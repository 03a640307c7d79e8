// Stand-in for the web updater core's business-logic interface (Core.Interfaces), which no registry serves.
namespace Core.Interfaces
{
    /// <summary>
    /// The version facts that the updater's caller hands in.
    /// </summary>
    public interface IBusinessLogic
    {
        /// <summary>
        /// The product version that names its release folder, e.g. "2.0".
        /// </summary>
        string GetVersion();

        /// <summary>
        /// The installed build, e.g. "2.0.0.5".
        /// </summary>
        string GetBuildVersionRaw();
    }
}
