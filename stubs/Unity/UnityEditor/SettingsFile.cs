// Stand-in for the editor's API: keeps the stand-in's settings between runs in small key=value
// files under the project's ProjectSettings/ and Library/ folders.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEditor
{
    /// <summary>
    /// Rereads the file on every Get and rewrites it whole on every Set. Each line splits at its
    /// first '=', and lines without a key are dropped.
    /// </summary>
    internal class SettingsFile
    {
        private readonly string m_RelativePath;

        internal SettingsFile(string relativePath) { m_RelativePath = relativePath; }

        private string FullPath { get { return Path.Combine(Directory.GetCurrentDirectory(), m_RelativePath); } }

        private Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(FullPath)) return values;
            foreach (var line in File.ReadAllLines(FullPath))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return values;
        }

        internal string Get(string key, string defaultValue = "")
        {
            string value;
            return Load().TryGetValue(key, out value) ? value : defaultValue;
        }

        internal void Set(string key, string value)
        {
            var values = Load();
            values[key] = value ?? "";
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath));
            File.WriteAllLines(FullPath, values.Select(kv => kv.Key + "=" + kv.Value));
        }

        internal bool GetBool(string key) { return Get(key) == "true"; }
        internal void SetBool(string key, bool value) { Set(key, value ? "true" : "false"); }
    }
}
