// Stand-in for the updater library's server-file copy and JSON reading (no registry serves it).
using System;
using System.IO;
using System.Threading.Tasks;
using GarrolorUpdater.DAL.Models;
using Newtonsoft.Json;
using NLog;

namespace GarrolorUpdater.DAL.Services
{
    public class IoService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly HttpService _httpService;

        public IoService(HttpService i_HttpService)
        {
            _httpService = i_HttpService;
        }

        /// <summary>
        /// Downloads the file to its LocalLocation; false (logged) when that fails.
        /// </summary>
        public async Task<bool> Copy(DefaultRemoteFile i_File)
        {
            try
            {
                using (var client = _httpService.CreateClient())
                {
                    var data = await client.GetByteArrayAsync(new Uri(new Uri(i_File.Server.Server), i_File.File));
                    Directory.CreateDirectory(Path.GetDirectoryName(i_File.LocalLocation));
                    File.WriteAllBytes(i_File.LocalLocation, data);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Could not copy {i_File.File} from {i_File.Server?.Server}");
                return false;
            }
        }
    }

    public static class JsonService
    {
        /// <summary>
        /// Reads the local copy of a server file.
        /// </summary>
        public static T Deserialize<T>(DefaultRemoteFile i_File) => Deserialize<T>(i_File.LocalLocation);

        public static T Deserialize<T>(string i_Path) => JsonConvert.DeserializeObject<T>(File.ReadAllText(i_Path));
    }
}
