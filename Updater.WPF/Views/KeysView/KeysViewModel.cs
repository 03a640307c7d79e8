/*
 * Keeps the list of access keys shown in the keys view, along with an encryption preference that
 * is saved to settings. Adding or removing a key goes through AccessKeyService on the shared
 * AccessKeyLocker.AccessKey and saves it. Keys is then rebuilt from that stored list, so the view
 * shows the saved set rather than a local copy. The constructor leaves Keys empty, and it is
 * filled only when Load or one of the key commands runs.
 */
using System.Collections.Generic;
using Cannoli.UniversalSettings;
using Cannoli.v5_0.Commands;
using Cannoli.v5_0.Interfaces.Commands;
using GarrolorUpdater.DAL.Helpers;
using GarrolorUpdater.DAL.Services;
using GarrolorUpdater.Models;
using Updater.WPF.Core;
using Updater.WPF.Services;
using Updater.WPF.Views.MainView;

namespace Updater.WPF.Views.KeysView
{
    public class KeysViewModel : ViewModelBase
    {
        private readonly UpdateServiceViewModel _updateService;
        private MainViewModel _mainViewModel;
        public Dictionary<string, string> Keys { get { return Get<Dictionary<string, string>>(); } set { Set(value); } }

        public string AddKeyString { get { return Get<string>(); } set { Set(value); } }
        public string ResultMessage { get { return Get<string>(); } set { Set(value); } }

        /// <summary>
        /// EncrptKey is written to settings and saved at once, but only when Set reports that the
        /// value actually changed.
        /// </summary>
        public bool EncrptKey
        {
            get { return Get<bool>(); }
            set
            {
                if (Set(value))
                {
                    Settings.Set(() => EncrptKey);
                    Settings.Save();
                }
            }
        }
        public IRelayCommand<string> AddKeyCommand { get; set; }
        public IRelayCommand<string> RemoveKeyCommand { get; set; }
        public IRelayCommand<string> CopyClipboardCommand { get; set; }

        /// <summary>
        /// This constructor wires the three commands. The parameterless one leaves Keys and the
        /// commands null, and the design subclass fills only Keys.
        /// </summary>
        public KeysViewModel(UpdateServiceViewModel i_UpdateService, MainViewModel i_MainViewModel)
        {
            _updateService = i_UpdateService;
            _mainViewModel = i_MainViewModel;
            Keys = new Dictionary<string, string>() { };
            ResultMessage = "";
            AddKeyCommand = new RelayCommand<string>(OnAddKey);
            RemoveKeyCommand = new RelayCommand<string>(OnRemoveKey);
            CopyClipboardCommand = new RelayCommand<string>(OnCopyClipboard);
        }

        public KeysViewModel()
        {
        }

        private void OnCopyClipboard(string i_Key)
        {
            System.Windows.Clipboard.SetText(i_Key);
        }

        public override void Load()
        {
            // Assigning through the setter means a stored true differs from the initial false, so
            // that value is written back and saved again on every load.
            EncrptKey = Settings.Get<bool>(() => EncrptKey, false);
            LoadViewModelKeys();
        }

        private void OnAddKey(string i_Key)
        {
            AccessKeyService.AddEncodedKey(AccessKeyLocker.AccessKey, i_Key);
            AccessKeyService.Save(AccessKeyLocker.AccessKey);
            LoadViewModelKeys();
            AddKeyString = string.Empty;
            // After an add, this starts the main view model's refresh. That method is async void,
            // so this handler returns before the refresh finishes.
            _mainViewModel.OnRefreshCommand();
        }

        private void OnRemoveKey(string i_Key)
        {
            AccessKeyService.RemoveEncodedKey(AccessKeyLocker.AccessKey, i_Key);
            AccessKeyService.Save(AccessKeyLocker.AccessKey);
            LoadViewModelKeys();
        }

        /// <summary>
        /// A new dictionary is filled and then assigned, not the old one cleared, so the setter raises
        /// a change and the bound list redraws. A key stored twice would make Add throw.
        /// </summary>
        private void LoadViewModelKeys()
        {
            var keys = new Dictionary<string, string>();
            foreach (var key in AccessKeyLocker.AccessKey.AccessKeys)
            {
                keys.Add(key, Encryption.Decrypt(key));
            }
            Keys = keys;
        }

        public override void UnLoad()
        {
        }
    }
}
