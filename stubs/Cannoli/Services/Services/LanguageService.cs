// Stand-in for Cannoli's language service (the Cannoli UI framework, which no registry serves).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cannoli.Services.Models;

namespace Cannoli.Services.Services
{
    /// <summary>
    /// The languages the program ships: English plus each culture with a satellite resource
    /// assembly beside the entry assembly (&lt;culture&gt;/&lt;name&gt;.resources.dll).
    /// </summary>
    public static class LanguageService
    {
        public static List<Language> AvailableLanguages { get; } = FindLanguages();

        /// <summary>
        /// The available language with that code (any case); English for an unknown or empty code.
        /// </summary>
        public static Language GetValidLanguage(string i_Code) =>
            AvailableLanguages.FirstOrDefault(i_L => string.Equals(i_L.Code, i_Code, StringComparison.OrdinalIgnoreCase)) ?? AvailableLanguages[0];

        private static List<Language> FindLanguages()
        {
            var languages = new List<Language> { new Language("en") };
            var assembly = Assembly.GetEntryAssembly();
            if (assembly == null)
                return languages;
            var satellite = assembly.GetName().Name + ".resources.dll";
            foreach (var folder in Directory.GetDirectories(Path.GetDirectoryName(assembly.Location)).OrderBy(i_F => i_F))
            {
                var code = Path.GetFileName(folder);
                if (code != "en" && File.Exists(Path.Combine(folder, satellite)))
                    languages.Add(new Language(code));
            }
            return languages;
        }
    }
}
