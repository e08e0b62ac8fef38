// Stand-in for the maker's CoreLib library (CoreLib.Process.LangList), which can't be had here;
// written from its callers. Lists the UI languages this program ships strings for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace CoreLib.Process
{
    public static class LangList
    {
        /// <summary>
        /// Culture ids: the neutral language of the program's own strings (its
        /// NeutralResourcesLanguage, or "en"), then each culture that has a folder of satellite
        /// resource assemblies beside the program.
        /// </summary>
        public static IEnumerable<string> Load()
        {
            var langs = new List<string>();

            var neutral = Assembly.GetEntryAssembly()?.GetCustomAttribute<NeutralResourcesLanguageAttribute>()?.CultureName;
            langs.Add(string.IsNullOrEmpty(neutral) ? "en" : neutral);

            var baseDir = AppContext.BaseDirectory;
            if (Directory.Exists(baseDir))
            {
                foreach (var dir in Directory.GetDirectories(baseDir))
                {
                    var name = Path.GetFileName(dir);
                    if (!IsCulture(name))
                        continue;
                    if (!Directory.EnumerateFiles(dir, "*.resources.dll").Any())
                        continue;
                    if (!langs.Contains(name, StringComparer.OrdinalIgnoreCase))
                        langs.Add(name);
                }
            }

            return langs;
        }

        static bool IsCulture(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            try
            {
                var ci = CultureInfo.GetCultureInfo(name, true);
                return !string.IsNullOrEmpty(ci.Name);
            }
            catch (CultureNotFoundException)
            {
                return false;
            }
        }
    }
}
