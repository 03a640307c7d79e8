using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GarrolorUpdater.Models.Enums;

namespace Updater.WPF.Views.ProductEditWindow.Models
{
	public class PropertyValueContentSelector : DataTemplateSelector
	{
		/// <summary>
		/// Falls back to the string template for a null or unmapped type; returns null when the
		/// container is not a FrameworkElement.
		/// </summary>
		public override DataTemplate SelectTemplate(object i_Item, DependencyObject i_Container)
		{
			DataTemplate returnCode = null;
			if (i_Container is FrameworkElement element)
			{
				if (i_Item is PropertValueViewModel p)
				{
					// The default is set first so a type missing from the table still gets an
					// editor.
					returnCode = element.FindResource("StringProperty") as DataTemplate;
					var temp = new Dictionary<Type, Action>
					{
						{
							typeof(string), () =>
							{
								returnCode = element.FindResource("StringProperty") as DataTemplate;
							}
						},
						{
							typeof(int), () =>
							{
								returnCode = element.FindResource("IntProperty") as DataTemplate;
							}
						},
						{
							typeof(bool), () =>
							{
								returnCode = element.FindResource("BooleanProperty") as DataTemplate;
							}
						},
						{
							typeof(VersionLocationTypes), () =>
							{
								returnCode = element.FindResource("EnumProperty") as DataTemplate;
							}
						},
						{
							typeof(ViewScopes), () =>
							{
								returnCode = element.FindResource("EnumProperty") as DataTemplate;
							}
						}
					};

					if (p.Type != null && temp.ContainsKey(p.Type))
					{
						temp[p.Type].Invoke();
					}
				}
			}

			return returnCode;
		}
	}
}
