/*
 * A design-time product-edit view model whose constructor assigns a sample package. Its node
 * metadata holds three editable properties: a string, an int with help text, and a
 * VersionLocationTypes enum. The Package setter expands these into the Properties dictionary.
 */
using GarrolorUpdater.Models;

namespace Updater.WPF.Views.ProductEditWindow.Design
{
	public class DesignProductEditWindowViewModel : ProductEditWindowViewModel
	{
		public DesignProductEditWindowViewModel()
		{
			// DownloadInfo is left unset, so GetProperties skips the download-file entries and the
			// server-folder step. The enum type is given by an assembly-qualified name, so
			// Type.GetType resolves it from the GarrolorUpdater assembly.
			Package = new AppPackage
			{
				Identity					= "Sample/1.0/dev/x64",
				IdentifyingFile				= "unknown",
				DisplayName					= "Sample package",
				Platform					= "Windows 98",
				DbNode						= new Node
				{
					MetaData				= new Data
					{
						Properties			= new System.Collections.Generic.Dictionary<string, PropertyValue>
						{
							{
								"SampleString", new PropertyValue
								{
									Value = "message", IsEditable = true, Type = System.Type.GetType("System.String")
								}
							},
							{
								"SampleInt", new PropertyValue
								{
									Value = "24", HelpText = "This is some help text", IsEditable = true, Type = System.Type.GetType("System.Int32")
								}
							},
							{
								"SampleEnum", new PropertyValue
								{
									Value = "File", IsEditable = true, Type = System.Type.GetType("GarrolorUpdater.Models.Enums.VersionLocationTypes, GarrolorUpdater")
								}
							}
						}
					}
				}
			};
		}
	}
}
