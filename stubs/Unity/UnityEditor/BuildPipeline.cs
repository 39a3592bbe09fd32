// Stand-in for the editor's API: build targets, options and the player files of the installed
// playback engines.
using System;
using System.IO;

namespace UnityEditor
{
    public enum BuildTarget { NoTarget = -2, StandaloneLinux64 = 24, Lumin = 39 }

    public enum BuildTargetGroup { Unknown = 0, Standalone = 1, Lumin = 28 }

    public enum ScriptingImplementation { Mono2x = 0, IL2CPP = 1 }

    [Flags]
    public enum BuildOptions
    {
        None = 0,
        Development = 1 << 0,
        AutoRunPlayer = 1 << 2,
        ConnectWithProfiler = 1 << 8,
        InstallInBuildFolder = 1 << 12,
        BuildScriptsOnly = 1 << 15,
    }

    public static class BuildPipeline
    {
        public static string GetBuildTargetName(BuildTarget target) { return target.ToString(); }

        public static BuildTarget GetBuildTargetByName(string name)
        {
            BuildTarget target;
            return Enum.TryParse(name, out target) ? target : BuildTarget.NoTarget;
        }

        /// <summary>The editor's player files for the target: PlaybackEngines/&lt;Target&gt;Support beside this assembly.</summary>
        public static string GetPlaybackEngineDirectory(BuildTarget target, BuildOptions options)
        {
            var editorDir = Path.GetDirectoryName(typeof(BuildPipeline).Assembly.Location);
            return Path.Combine(editorDir, "PlaybackEngines", target + "Support");
        }
    }

    /// <summary>A source build is one run with UNITY_DEVELOPER_FOLDER set to the source tree.</summary>
    public static class Unsupported
    {
        public static string GetBaseUnityDeveloperFolder() { return Environment.GetEnvironmentVariable("UNITY_DEVELOPER_FOLDER"); }
        public static bool IsSourceBuild() { return !string.IsNullOrEmpty(GetBaseUnityDeveloperFolder()); }
    }
}
