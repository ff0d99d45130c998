// Stand-in for SFB.StandaloneFileBrowser and SFB.ExtensionFilter (Standalone File Browser plug-in):
// the "native dialog" prints its title, folder and filters to stdout and reads one line (a path)
// from standard input; an empty line or end of input is Cancel.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class StandaloneFileBrowser
    {
        // Returns the typed file (one matching the filters; the program checks that it exists), or an empty array on Cancel.
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var path = Ask("Open file", title, directory, extensions);
            if (path == null) return new string[0];
            var allowed = (extensions ?? new ExtensionFilter[0]).SelectMany(f => f.Extensions ?? new string[0]).ToList();
            var ext = Path.GetExtension(path).TrimStart('.');
            if (allowed.Count > 0 && !allowed.Contains("*") && !allowed.Any(a => string.Equals(a, ext, StringComparison.OrdinalIgnoreCase)))
                return Cancel("not one of the filter's file types: " + path);
            return new[] { path };
        }

        // Returns the chosen path, or "" on Cancel.
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            var filters = string.IsNullOrEmpty(extension) ? new ExtensionFilter[0] : new[] { new ExtensionFilter("", extension) };
            return Ask("Save file", title + " [" + defaultName + (string.IsNullOrEmpty(extension) ? "" : "." + extension) + "]", directory, filters) ?? "";
        }

        private static string Ask(string kind, string title, string directory, ExtensionFilter[] filters)
        {
            var filterText = string.Join("; ", (filters ?? new ExtensionFilter[0]).Select(f =>
                (string.IsNullOrEmpty(f.Name) ? "" : f.Name + " ") + "(" + string.Join(", ", (f.Extensions ?? new string[0]).Select(e => "*." + e)) + ")"));
            Console.Out.WriteLine("[" + kind + " dialog] " + title + " | folder: " + directory + " | filters: " + (filterText.Length > 0 ? filterText : "all files"));
            Console.Out.WriteLine("Type a path (empty line = Cancel):");
            Console.Out.Flush();
            var line = Console.In.ReadLine()?.Trim().Trim('"');
            if (string.IsNullOrEmpty(line)) { Console.Out.WriteLine("[dialog cancelled]"); return null; }
            return Path.GetFullPath(Path.Combine(string.IsNullOrEmpty(directory) ? Directory.GetCurrentDirectory() : directory, line));
        }

        private static string[] Cancel(string why)
        {
            Console.Out.WriteLine("[dialog cancelled: " + why + "]");
            return new string[0];
        }
    }
}
