// Stand-in for the updater library's command server (locks an edit server and commands other machines): it reports and logs what it is asked.
using System;
using System.Threading.Tasks;
using GarrolorUpdater.Models;
using NLog;

namespace GarrolorUpdater.DAL.Services
{
    public class CommandServerService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly string _editServerPath;

        public enum ServerCommands
        {
            SendMessage
        }

        public CommandServerService(string i_EditServerPath, Configuration i_Configuration)
        {
            _editServerPath = i_EditServerPath;
        }

        public Task LockAsync(string i_Reason, Action<string> i_Progress)
        {
            Report($"Locked {_editServerPath}: {i_Reason}", i_Progress);
            return Task.CompletedTask;
        }

        public void CreateCommand(ServerCommands i_Command, string i_Argument) => Logger.Info($"Command {i_Command} for {_editServerPath}: {i_Argument}");

        public Task UnLock(Action<string> i_Progress)
        {
            Report($"Unlocked {_editServerPath}", i_Progress);
            return Task.CompletedTask;
        }

        private static void Report(string i_Message, Action<string> i_Progress)
        {
            Logger.Info(i_Message);
            i_Progress?.Invoke(i_Message);
        }
    }
}
