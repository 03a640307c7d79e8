// Stand-in for the updater library's enums (no registry serves it).
namespace GarrolorUpdater.Models.Enums
{
    /// <summary>
    /// Which products the program lists.
    /// </summary>
    public enum ViewScopes
    {
        Available
    }

    /// <summary>
    /// Where a package's installed version is read: its identifying file.
    /// </summary>
    public enum VersionLocationTypes
    {
        File
    }
}
