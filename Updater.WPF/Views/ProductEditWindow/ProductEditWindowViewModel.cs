/*
 * Edits a package's properties and writes the changes back to XML files on the edit server.
 * Setting Package rebuilds Properties from the node's properties. When the package has a
 * DownloadInfo, four entries from its download file are added as well. Saving counts the modified
 * entries and asks for confirmation. Under a server lock it then rewrites each changed element,
 * sends a summary message and unlocks. The window closes in every case except when the user
 * cancels.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using Cannoli.v5_0.Interfaces.Commands;
using Cannoli.Services.MessageBox;
using Cannoli.Services.MessageBox.Types;
using GarrolorUpdater.DAL;
using GarrolorUpdater.DAL.Services;
using GarrolorUpdater.Models;
using Models = GarrolorUpdater.Models;
using NLog;
using Updater.WPF.Core;
using Updater.WPF.Services;
using Updater.WPF.Views.MainView;
using Updater.WPF.Views.ProductEditWindow.Models;
using Cannoli.v5_0.Commands;

namespace Updater.WPF.Views.ProductEditWindow
{
	public class ProductEditWindowViewModel : ViewModelBase
	{
		public AppPackage Package
		{
			get => Get<AppPackage>();
			set
			{
				// Properties is rebuilt only when Set reports a new package. A failure while
				// building is shown as an error message and not thrown, which can leave Properties
				// partly filled.
				if (Set (value))
				{
					try
					{
						GetProperties(value);
					}
					catch (Exception e)
					{
						new MessageBoxService().ShowError(e.Message);
					}
				}
			}
		}

		private void GetProperties(AppPackage i_Value)
		{
			// The dictionary is replaced rather than cleared, so any binding to the old one sees a
			// new instance.
			Properties = new Dictionary<string, PropertValueViewModel>();
			foreach (var property in i_Value.DbNode.GetProperties(i_Value.DownloadInfo))
			{
				// IsModified = false comes after Value in the initializer because the Value setter
				// raises IsModified. A null IsEditable counts as editable.
				var propertyValue = new PropertValueViewModel()
				{
					IsEditable     = property.Value.IsEditable ?? true,
					Source         = property.Value.Source,
					Type           = property.Value.Type,
					Value          = property.Value.Value,
					HelpText       = property.Value.HelpText,
					IsModified     = false
				};
				if (i_Value.DownloadInfo != null)
				{
					// Location choices exist only when there is a DownloadInfo. The selected
					// location starts at the property's own Source.
					propertyValue.PropertyLocations = i_Value.DbNode.GetPropertyLocations(i_Value.DownloadInfo);
					propertyValue.SelectedPropertyLocation = propertyValue.Source;
				}

				Properties.Add(property.Key, propertyValue);
			}

			if (i_Value.DownloadInfo != null)
			{
				// The server folder is the part of the first property's Source that comes before
				// the product node's name. For example, "C:\Repo\Products\App\p.xml" with the name
				// "App" gives "C:\Repo\Products\". If Properties is empty, First throws. If the
				// name is not found, IndexOf returns -1 and Substring throws. In both cases the
				// Package setter shows the error.
				var serverFolder =
					Properties.First().Value.Source.Substring(
						0,
						Properties.First().Value.Source.IndexOf(i_Value.DbNode.GetProductNode().Name));

				// All four added entries point their Source at the same download-info file under
				// the package's Identity folder. The keys are used on save as XML element names in
				// that file.
				Properties.Add(
					"RemoteReleaseNotes",
					new PropertValueViewModel
					{
						IsEditable = true,
						Source    = $"{serverFolder}\\{i_Value.Identity}\\{i_Value.DownloadInfo.DownloadInfoFilename}".UnixToWin(),
						Value     = i_Value.DownloadInfo.RemoteReleaseNotes,
						IsModified  = false
					});

				Properties.Add(
					"DisplayName",
					new PropertValueViewModel
					{
						IsEditable = true,
						Source    = $"{serverFolder}\\{i_Value.Identity}\\{i_Value.DownloadInfo.DownloadInfoFilename}".UnixToWin(),
						Value = i_Value.DownloadInfo.DisplayName,
						IsModified = false
					});

				Properties.Add(
					nameof(DownloadInfo.LocalRunCommand),
					new PropertValueViewModel
					{
						IsEditable = true,
						Source    = $"{serverFolder}\\{i_Value.Identity}\\{i_Value.DownloadInfo.DownloadInfoFilename}".UnixToWin(),
						Value = i_Value.DownloadInfo.LocalRunCommand,
						IsModified = false
					});

				Properties.Add(
					nameof(DownloadInfo.LocalUninstallCommand),
					new PropertValueViewModel
					{
						IsEditable = true,
						Source    = $"{serverFolder}\\{i_Value.Identity}\\{i_Value.DownloadInfo.DownloadInfoFilename}".UnixToWin(),
						Value = i_Value.DownloadInfo.LocalUninstallCommand,
						IsModified = false
					});
			}
		}

		public Dictionary<string, PropertValueViewModel> Properties
		{
			get => Get<Dictionary<string, PropertValueViewModel> >();
			set => Set (value);
		}

		public bool IsBusy
        {
			get => Get<bool>();
			set => Set (value);
		}

		public string BusyMessage
        {
			get => Get<string>();
			set => Set (value);
		}


		public IRelayCommand SaveCommand { get; set; }
		/// <summary>
		/// The command closes the window without saving.
		/// </summary>
		public IRelayCommand CloseWindowCommand { get; set; } = new RelayCommand(() =>
		{
			WindowService.CloseWindow(typeof(ProductEditWindow));
		});

		public ProductEditWindowViewModel()
		{
			SaveCommand = new RelayCommand(OnSave);
		}

		/// <summary>
		/// The method is async void, so callers cannot await it. Exceptions inside the task are
		/// caught and shown there.
		/// </summary>
		private async void OnSave()
		{
			var messageBox      = new MessageBoxService();

			var count           = Properties.Values.Count(i_X => i_X.IsModified);
			// When nothing is modified, the window closes without a prompt or any server contact.
			if (count == 0)
			{
				WindowService.CloseWindow(typeof(ProductEditWindow));
				return;
			}

			var result          = messageBox.ShowOkCancel($"Do you want to save these ({count}) changes?", null, DialogIcons.Question);
			// Choosing Cancel leaves the window open and the edits in place.
			if (result == DialogResults.Ok)
			{
				// The "EditServer" setting is the root folder that each Source is mapped onto.
				var editServerPath	= ConfigurationManager.AppSettings["EditServer"];
				IsBusy              = true;
				var commandServer   = new CommandServerService(editServerPath, new GarrolorUpdater.Models.Configuration());
				// The file work runs on a worker thread. BusyMessage is updated from the lock and
				// unlock callbacks.
				await Task.Run(async ()=>
				{
					try
					{
						await commandServer.LockAsync("Updating properties", (s) => BusyMessage = s);
						// The summary opens with the source paths of all modified entries,
						// separated by commas.
						var sb			= new StringBuilder("Updated => " + string.Join(", ", Properties.Values.Where(i_X => i_X.IsModified).Select(i_X => i_X.Source)));

						foreach (var keyValuePair in Properties.Where(i_X => i_X.Value.IsModified))
						{
							// editFolder is the last segment of the server path, with its leading
							// backslash and in lower case. For example, "\\srv\Edit" gives
							// "\edit".
							var editFolder  = editServerPath.Substring(editServerPath.LastIndexOf("\\")).ToLower();

							var i           = keyValuePair.Value.Source.ToLower().IndexOf(editFolder);
							// The part of Source after that segment is appended to the server
							// root. For example, "C:\Cache\Edit\App\a.xml" contributes
							// "\App\a.xml".
							var path        = editServerPath + "\\" + keyValuePair.Value.Source.Substring(i + editFolder.Length);
							var xml         = XDocument.Load(path);
							// The message gets the old value before it is overwritten.
							sb.Append($"\r\n\t{keyValuePair.Key}({xml.Root.Element(keyValuePair.Key).Value}) = {keyValuePair.Value.Value}");
							// The element must already exist directly under the root, or the
							// Element call returns null and the write throws. Files saved before
							// the failure stay changed.
							xml.Root.Element(keyValuePair.Key).Value = keyValuePair.Value.Value;
							xml.Save(path);
						}

						// The message goes out only after every modified file has been saved.
						commandServer.CreateCommand(CommandServerService.ServerCommands.SendMessage, sb.ToString());
					}
					catch (Exception e)
					{
						new MessageBoxService().ShowError(e.Message);
					}
					finally
                    {
						// The unlock runs in finally, so the lock is released whether the writes
						// succeed or fail.
						await commandServer.UnLock((s) => BusyMessage = s);
					}
				});
				// The busy state clears and the window closes after the task finishes, even if an
				// error was shown.
				IsBusy              = false;
				WindowService.CloseWindow(typeof(ProductEditWindow));
			}
		}

		public override void Load()
		{
		}

		public override void UnLoad()
		{
		}
	}
}
