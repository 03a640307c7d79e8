// Stand-in for the updater library's access keys (no registry serves it).
using System.Collections.Generic;

namespace GarrolorUpdater.Models
{
    /// <summary>
    /// The encoded access keys the user entered; they go with each catalog request.
    /// </summary>
    public class AccessKey
    {
        public List<string> AccessKeys { get; } = new List<string>();
    }

    public static class AccessKeyLocker
    {
        public static AccessKey AccessKey { get; } = new AccessKey();
    }
}
