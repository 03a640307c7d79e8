// Stand-in for the updater library's helper extensions (no registry serves it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GarrolorUpdater.Models
{
    public static class ModelExtensions
    {
        public static bool IsNullOrEmpty(this string i_Text) => string.IsNullOrEmpty(i_Text);

        public static bool IsNotNullOrEmpty(this string i_Text) => !string.IsNullOrEmpty(i_Text);

        /// <summary>
        /// True for an absolute http or https address.
        /// </summary>
        public static bool IsUrl(this string i_Text) =>
            Uri.TryCreate(i_Text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        /// <summary>
        /// Expands {LocalAppData}, {AppDir} (the program's folder) and {Culture.LongName} (e.g. "en-US").
        /// </summary>
        public static string DeTokenize(this string i_Text) => i_Text?
            .Replace("{LocalAppData}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData))
            .Replace("{AppDir}", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'))
            .Replace("{Culture.LongName}", CultureInfo.CurrentUICulture.Name);

        /// <summary>
        /// The name's path in the program's app-data folder (that of Settings.json).
        /// </summary>
        public static string ToAppDataFilename(this string i_Name) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garrolor", "UniversalUpdater", i_Name);

        /// <summary>
        /// The name's path in the download cache; "" gives the cache folder, created when missing.
        /// </summary>
        public static string ToDownloadCache(this string i_Name)
        {
            var cache = "DownloadCache".ToAppDataFilename();
            Directory.CreateDirectory(cache);
            return Path.Combine(cache, i_Name);
        }

        public static string WinToUnix(this string i_Path) => i_Path.Replace('\\', '/');

        public static string UnixToWin(this string i_Path) => i_Path.Replace('/', '\\');

        /// <summary>
        /// True while a package is downloading, queued, installing or uninstalling.
        /// </summary>
        public static bool IsBusy(this IEnumerable<ProductRemote> i_Products) =>
            i_Products.SelectMany(i_X => i_X.Packages).Any(i_X => i_X.State.IsBusy());

        internal static bool IsBusy(this ProductStates i_State) =>
            i_State == ProductStates.Downloading || i_State == ProductStates.InstallQueued || i_State == ProductStates.Installing || i_State == ProductStates.Uninstalling;

        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> i_Dictionary, TKey i_Key, TValue i_DefaultValue) =>
            i_Dictionary.TryGetValue(i_Key, out var value) ? value : i_DefaultValue;

        /// <summary>
        /// Copies every public read-write property of the source onto the target.
        /// </summary>
        public static void CopyPropertiesTo<T>(this T i_Source, T i_Target)
        {
            foreach (var property in typeof(T).GetProperties().Where(i_X => i_X.CanRead && i_X.GetSetMethod() != null && i_X.GetIndexParameters().Length == 0))
                property.SetValue(i_Target, property.GetValue(i_Source));
        }
    }
}
