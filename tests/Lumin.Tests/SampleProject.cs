// A temporary copy of the sample project that every test runs in (the module keeps static state
// tied to the first project it sees), with the stand-in SDK set and a fresh stand-in device.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lumin.Tests
{
    public static class SampleProject
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public static readonly string SdkPath = Path.Combine(RepoRoot, "stubs", "mlsdk");
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "lumin-tests-" + Guid.NewGuid().ToString("N"));

        static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "mlsdk"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>A fresh copy of the sample's settings and output, the SDK path set, no device state.</summary>
        public static void Reset()
        {
            foreach (var name in new[] { "MLSDK", "MLSDK_ROOT", "MLSDK_UNITY", "MLDB_NO_DEVICE", "UNITY_DEVELOPER_FOLDER" })
                Environment.SetEnvironmentVariable(name, null);
            if (!Directory.Exists(Root))
                FileUtil.CopyFileOrDirectory(Path.Combine(RepoRoot, "example", "SampleProject"), Root);
            Directory.SetCurrentDirectory(Root);
            foreach (var dir in new[] { "Library", "Temp", "Builds", "MldbState" }) FileUtil.DeleteFileOrDirectory(dir);
            foreach (var file in new[] { "ProjectSettings/ProjectSettings.txt", "Assets/Plugins/Lumin/manifest.xml", "Assets/Scenes/Main.unity" })
                File.Copy(Path.Combine(RepoRoot, "example", "SampleProject", file), file, true);
            Environment.SetEnvironmentVariable("MLDB_STATE_DIR", Path.Combine(Root, "MldbState"));
            EditorPrefs.SetString("LuminSDKRoot", SdkPath);
        }

        /// <summary>Runs the example host with these lines on standard input; returns its exit code and output.</summary>
        public static (int code, string output) Run(string input, params string[] args)
        {
            var output = new StringWriter();
            var oldOut = Console.Out;
            Console.SetOut(output);
            Console.SetIn(new StringReader(input));
            try { return (EditorHost.Main(args), output.ToString()); }
            finally { Console.SetOut(oldOut); }
        }

        public static string ReadEntry(string mpk, string entry)
        {
            using (var zip = ZipFile.OpenRead(mpk))
                return new StreamReader(zip.GetEntry(entry).Open()).ReadToEnd();
        }

        public static string[] Entries(string mpk)
        {
            using (var zip = ZipFile.OpenRead(mpk))
                return zip.Entries.Select(e => e.FullName).ToArray();
        }

        public static string Mldb(params string[] args)
        {
            var psi = new System.Diagnostics.ProcessStartInfo(Path.Combine(SdkPath, "tools", "mldb", "mldb"), args) { RedirectStandardOutput = true };
            using (var p = System.Diagnostics.Process.Start(psi))
            {
                var text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }
    }
}
