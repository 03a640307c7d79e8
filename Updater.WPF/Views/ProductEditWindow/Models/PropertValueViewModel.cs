/*
 * Wraps a single editable property for the edit window. Its change-notifying fields hold the
 * value, source, type, help text and the list of candidate locations. Assigning a different Value
 * raises IsModified, which the save logic uses to pick what to write. Assigning HelpText also
 * keeps HasHelpText in step.
 */
using System;
using System.Collections.Generic;
using Cannoli.v5_0.Base.Utilities;
using Cannoli.v5_0.Base.ViewModels.Simple;
using Cannoli.v5_0.Interfaces.Commands;
using GarrolorUpdater.Models;

namespace Updater.WPF.Views.ProductEditWindow.Models
{
	public class PropertValueViewModel : SimpleViewModelBase, IPropertyValue
	{
		public List<string> PropertyLocations
        {
			get;
			set;
        }

		public string SelectedPropertyLocation
		{
			get => Get<string>();
			set => Set (value);
		}

		/// <summary>
		/// The property is declared bool? but reads its backing field as bool, so it yields false
		/// rather than null when unset.
		/// </summary>
		public bool? IsEditable
		{
			get => Get<bool>();
			set => Set (value);
		}

		public Type Type
		{
			get => Get<Type>();
			set => Set (value);
		}

		public string Source
		{
			get => Get<string>();
			set => Set (value);
		}

		public string Value
		{
			get => Get<string>();
			// IsModified is raised only when the new text differs from the current text and Set
			// reports a change. Writing the same text again leaves the flag alone.
			set
			{
				if (value != Value)
				{
					if (Set (value))
					{
						IsModified  = true;
					}
				}
			}
		}

		[DependsUpon(nameof(HelpText))]
		public bool HasHelpText
		{
			get => Get<bool>();
			set => Set (value);
		}

		public string HelpText
		{
			get => Get<string>();
			set
			{
				Set (value);
				// HasHelpText is false for both null and empty help text.
				HasHelpText = value.IsNotNullOrEmpty();
			}
		}

		public bool IsModified
        {
			get => Get<bool>();
			set => Set (value);
		}
	}
}
