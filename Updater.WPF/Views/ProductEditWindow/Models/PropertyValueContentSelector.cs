/*
 * Picks the data template for a property row by the wrapped property's CLR type. String, int, bool
 * and the two enum types map to templates found by resource key. Any other type, or a null type,
 * falls back to the string template.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GarrolorUpdater.Models.Enums;

namespace Updater.WPF.Views.ProductEditWindow.Models
{
	public class PropertyValueContentSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object i_Item, DependencyObject i_Container)
		{
			DataTemplate template = null;
			// When the container is not a FrameworkElement, or the item is not a
			// PropertValueViewModel, the method returns null.
			if (i_Container is FrameworkElement element)
			{
				if (i_Item is PropertValueViewModel p)
				{
					// The string template is loaded first as the default, so it stays in place
					// when no entry below matches.
					template = element.FindResource("StringProperty") as DataTemplate;
					var templateSetters = new Dictionary<Type, Action>
					{
						{
							typeof(string), () =>
							{
								template = element.FindResource("StringProperty") as DataTemplate;
							}
						},
						{
							typeof(int), () =>
							{
								template = element.FindResource("IntProperty") as DataTemplate;
							}
						},
						{
							typeof(bool), () =>
							{
								template = element.FindResource("BooleanProperty") as DataTemplate;
							}
						},
						{
							typeof(VersionLocationTypes), () =>
							{
								template = element.FindResource("EnumProperty") as DataTemplate;
							}
						},
						{
							typeof(ViewScopes), () =>
							{
								template = element.FindResource("EnumProperty") as DataTemplate;
							}
						}
					};

					// Each action only reassigns the captured template variable; for example, a
					// Type of typeof(int) replaces the default with "IntProperty". Both enum types
					// share "EnumProperty".
					if (p.Type != null && templateSetters.ContainsKey(p.Type))
					{
						templateSetters[p.Type].Invoke();
					}
				}
			}

			return template;
		}
	}
}
