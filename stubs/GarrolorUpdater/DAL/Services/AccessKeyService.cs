// Stand-in for the updater library's access-key store (no registry serves it).
using System.Collections.Generic;
using Cannoli.UniversalSettings;
using GarrolorUpdater.Models;

namespace GarrolorUpdater.DAL.Services
{
    /// <summary>
    /// Keeps the encoded access keys in the setting "AccessKeys". Only the catalog knows what a key unlocks.
    /// </summary>
    public static class AccessKeyService
    {
        /// <summary>
        /// Replaces AccessKeyLocker.AccessKey's keys with the stored ones.
        /// </summary>
        public static void Load()
        {
            AccessKeyLocker.AccessKey.AccessKeys.Clear();
            AccessKeyLocker.AccessKey.AccessKeys.AddRange(Settings.Get("AccessKeys", new List<string>()));
        }

        /// <summary>
        /// Adds a key once; blanks around it are dropped.
        /// </summary>
        public static void AddEncodedKey(AccessKey i_AccessKey, string i_Key)
        {
            var key = i_Key?.Trim();
            if (key.IsNotNullOrEmpty() && !i_AccessKey.AccessKeys.Contains(key))
                i_AccessKey.AccessKeys.Add(key);
        }

        public static void RemoveEncodedKey(AccessKey i_AccessKey, string i_Key) => i_AccessKey.AccessKeys.Remove(i_Key);

        public static void Save(AccessKey i_AccessKey)
        {
            Settings.Set("AccessKeys", i_AccessKey.AccessKeys);
            Settings.Save();
        }
    }
}
