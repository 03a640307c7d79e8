// Stand-in for Cannoli's theme changer (the Cannoli UI framework, which no registry serves).
using System;
using System.Windows;

namespace Cannoli.ThemeChanger
{
    public static class ThemeChanger
    {
        /// <summary>
        /// Replaces the application's merged dictionary loaded from the old theme (and any already
        /// loaded from the new one) by one loaded from the new theme, in the same place; appends it
        /// when neither is there.
        /// </summary>
        public static void ApplyTheme(Uri i_NewTheme, Uri i_OldTheme)
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            var index = dictionaries.Count;
            for (var i = dictionaries.Count - 1; i >= 0; i--)
            {
                if (dictionaries[i].Source == i_OldTheme || dictionaries[i].Source == i_NewTheme)
                {
                    dictionaries.RemoveAt(i);
                    index = i;
                }
            }
            dictionaries.Insert(index, new ResourceDictionary { Source = i_NewTheme });
        }
    }
}
