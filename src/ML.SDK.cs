/*
 * Locates a Lumin SDK install and exposes the paths of its tools, plus the per-platform build
 * settings that the build reads. GetPath resolves the SDK by trying the stored setting, several
 * environment variables and, optionally, a folder dialog. It checks each candidate with
 * IsPathValid and writes the winner back into UserBuildSettings.SDKPath. An SDK instance fixes the
 * host type and root path, and its nested tool objects keep a reference to it and compute their
 * paths on demand from those two values. UserBuildSettings keeps everything as strings in the
 * editor's Lumin platform settings, with SDKPath also kept in EditorPrefs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEditor.Lumin.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Environment = System.Environment;
using Object = UnityEngine.Object;

namespace UnityEditor.Lumin
{
    /// <summary>
    /// Access point for all things Lumin SDK. Use <see cref="Find"/> to acquire an instance.
    /// </summary>
    /// <example><![CDATA[ 
    /// var sdk = SDK.Find(true);
    /// var exec = sdk.Toolchain.GetPathForLibrary("c++.so");
    /// 
    /// Debug.Log(exec);
    /// ]]></example>
	public class SDK
	{
        /// <summary>
        /// The operating system of the editor machine, which selects the executable and script
        /// extensions used for SDK tool paths.
        /// </summary>
        public enum HostType
        {
            Win64,
            OSX,
            Linux64,
        }
        /// <summary>
        /// Executable is zero, so it cannot be tested as a flag. Only SharedLibrary and
        /// StaticLibrary are combined, as in the default mask of GetPathForLibrary.
        /// </summary>
        [Flags]
        public enum BinaryType
        {
            Executable          = 0,
            SharedLibrary       = 1 << 0,
            StaticLibrary       = 1 << 1,
        }
        /// <summary>
        /// Base class for the tool helpers; each one keeps its owning SDK, so its paths follow that
        /// SDK's root and host.
        /// </summary>
        public abstract class SDKTool
        {
            private readonly SDK _SDK;
            /// <summary>
            /// Owning <see cref="SDK"/> instance
            /// </summary>
            protected SDK SDK { get { return _SDK; } }
            protected SDKTool(SDK sdk)
            {
                _SDK = sdk;
            }
        }
        private readonly InternalTools _Internal;
        private readonly HostType _Host;
        private readonly MabuTool _Mabu;
        private readonly MldbTool _Mldb;
        private readonly string _Path;
	    private readonly ToolchainInfo _Toolchain;
		internal const string DirectoryPreferenceKey = "LuminSDKRoot";
        /// <summary>
        /// Validation comes first, so no tool objects are built for a bad path. _Path must be
        /// assigned before HasInternal is read, because that property looks under it.
        /// </summary>
        private SDK(HostType host, string path)
        {
            if (!IsPathValid(path))
            {
                throw new Exception($"Invalid SDK Path: \"{path}\"");
            }
            _Host = host;
            _Path = path;
            _Toolchain = new ToolchainInfo(this);
            _Mabu = new MabuTool(this);
            _Mldb = new MldbTool(this, "");
            _Internal = HasInternal ? new InternalTools(this) : null;
        }
        public SDK(string path) : this(GetHostForPlatform(), path)
        {

        }
        /// <summary>
        /// Resolves the path without prompting; if nothing valid is found, GetPath returns null and
        /// the private constructor throws.
        /// </summary>
        public SDK() : this(GetHostForPlatform(), GetPath())
        {

        }
        /// <summary>
        /// Finds a valid Lumin SDK based on the following criteria:
        ///     * <see cref="UserBuildSettings.SDKPath"/>
        ///     * MLSDK_UNITY Env Var
        ///     * MLSDK_ROOT Env Var
        ///     * Path from a folder selection dialog, only when <paramref name="prompt"/> is true
        ///     * MLSDK Env Var
        /// </summary>
        /// <param name="prompt">If true, will prompt if it cannot find a valid SDK.</param>
        /// <returns>Valid SDK</returns>
        /// <exception cref="Exception">No valid SDK found.</exception>
        public static SDK Find(bool prompt = false)
        {
            return new SDK(GetPath(prompt));
        }

	    public string GetExtension(BinaryType type)
	    {
	        return GetExtension(_Host, type);
	    }

        /// <summary>
        /// Maps a host and binary kind to a file extension without the dot. Unix-like hosts return
        /// null for executables, and Path.ChangeExtension treats null as removing the extension, so
        /// tool names stay bare there. Combined flags such as SharedLibrary|StaticLibrary match no
        /// case and fall through to the exception.
        /// </summary>
        public static string GetExtension(HostType host, BinaryType type)
        {
            switch (host)
            {
                case HostType.Win64:
                    switch (type)
                    {
                        case BinaryType.Executable:
                            return "exe";
                        case BinaryType.SharedLibrary:
                            return "dll";
                        case BinaryType.StaticLibrary:
                            return "lib";
                    }
                    break;
                case HostType.OSX:
                    switch (type)
                    {
                        case BinaryType.Executable:
                            return null;
                        case BinaryType.SharedLibrary:
                            return "dylib";
                        case BinaryType.StaticLibrary:
                            return "a";
                    }
                    break;
                case HostType.Linux64:
                    switch (type)
                    {
                        case BinaryType.Executable:
                            return null;
                        case BinaryType.SharedLibrary:
                            return "so";
                        case BinaryType.StaticLibrary:
                            return "a";
                    }
                    break;
            }
            throw new Exception("Unrecognized Host/BinaryType!");
        }
        /// <summary>
        /// With no argument, the running editor's platform decides. Editor and player variants of
        /// the same OS map to the same host.
        /// </summary>
        public static HostType GetHostForPlatform(RuntimePlatform? platform = null)
        {
            switch (platform ?? Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return HostType.OSX;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return HostType.Win64;
                case RuntimePlatform.LinuxEditor:
                case RuntimePlatform.LinuxPlayer:
                    return HostType.Linux64;
            }
            throw new NotSupportedException("Platform not supported as a host!");
        }

        /// <summary>
        /// Only Windows has a script extension, so mabu resolves to mabu.cmd there and to bare mabu
        /// elsewhere.
        /// </summary>
        private static string GetScriptExtension(HostType host)
        {
            switch (host)
            {
                case HostType.Win64:
                    return "cmd";
                case HostType.OSX:
                case HostType.Linux64:
                    return null;
            }
            throw new NotSupportedException("Platform not supported as a host!");
        }
        /// <summary>
        /// If the current Lumin SDK instance has an internal toolchain
        /// available
        /// </summary>
        public bool HasInternal { get { return PathHelper.Exists(PathHelper.Combine(_Path, "internal")); } }

        public bool HasMLRemote { get { return PathHelper.Exists(PathHelper.Combine(_Path, "VirtualDevice")); } }
        
        /// <summary>
        /// Internal toolset, including MLDB for internal builds
        /// </summary>
        public InternalTools Internal { get { return _Internal; } }

        /// <summary>
        /// Develop OS host
        /// </summary>
        public HostType Host { get { return _Host; } }

        public MabuTool Mabu { get { return _Mabu; } }
        
        public MldbTool Mldb { get { return _Mldb; } }

        public string Path { get { return _Path; } }


	    public ToolchainInfo Toolchain { get { return _Toolchain; } }

        public string Target { get { return "aarch64-linux-android"; } }

	    /// <summary>
	    /// Each candidate is tried only if the one before it failed validation: stored SDKPath,
	    /// MLSDK_UNITY, MLSDK_ROOT, the folder dialog when prompt is set, then MLSDK. A valid
	    /// result is saved through SDKPath, so the next lookup succeeds at the first check.
	    /// </summary>
	    private static string GetPath(bool prompt = false)
        {
            string selected = UserBuildSettings.SDKPath;
            if (!IsPathValid(selected))
            {
                selected = Environment.GetEnvironmentVariable("MLSDK_UNITY");
            }
			if (!IsPathValid(selected))
			{
				selected = Environment.GetEnvironmentVariable("MLSDK_ROOT");
			}
			if (!IsPathValid(selected) && prompt)
			{
				// Repeats until the chosen folder is valid or the dialog is cancelled. Cancelling
				// returns an empty string, which ends the loop without a warning.
				do
				{
					selected = EditorUtility.OpenFolderPanel("Select Lumin SDK", "", null);
					if (!IsPathValid(selected) && !string.IsNullOrEmpty(selected))
					{
						DialogHelper.Prompt("Invalid Lumin SDK Path!",
							"Could not find a valid Lumin SDK at this location. Please provide a valid Lumin SDK path.",
							"OK", "", false);
					}
				} while (!IsPathValid(selected) && !string.IsNullOrEmpty(selected));
			}
			var usingEnv = false;
			if (!IsPathValid(selected))
			{
				selected = Environment.GetEnvironmentVariable("MLSDK");
				// The flag is set even when MLSDK is unset. It only matters if the result is
				// valid, where it makes a notice tell the user that the environment variable was
				// used.
				usingEnv = true;
			}
			if (IsPathValid(selected))
			{
			    if (usingEnv)
			        DialogHelper.Prompt("No Lumin SDK Path selected!",
			            $"Using MLSDK Environment Variable, Path set to \"{selected}\"."
                        + @"You can set the Lumin SDK path in build settings to override this value.",
			            "OK", "", false);
			    UserBuildSettings.SDKPath = selected;
                return selected;
            }
            // Best we could do...
			return null;
        }

        /// <summary>
        /// A directory counts as an SDK only if it exists and contains a .metadata subdirectory;
        /// null or empty input is rejected first.
        /// </summary>
        public static bool IsPathValid(string path)
		{
	        if (string.IsNullOrEmpty(path))
		        return false;
	        if (!Directory.Exists(path))
		        return false;
	        if (!Directory.Exists(System.IO.Path.Combine(path, ".metadata")))
		        return false;
	        return true;
		}

	    public class ToolchainInfo : SDKTool
        {
            internal ToolchainInfo(SDK sdk) : base(sdk)
            {
            }
            public string Binaries { get { return PathHelper.Combine(Root, "bin"); } }
            public string Root { get { return PathHelper.Combine(SDK.Path, "tools", "toolchains"); } }
            public string SystemRoot { get { return PathHelper.Combine(SDK.Path, "lumin"); } }
            /// <summary>
            /// On Windows this gives clang++.exe in the toolchain bin folder; on other hosts the
            /// null executable extension leaves clang++ bare. Passing isCpp as false selects clang.
            /// </summary>
            public string GetClangPath(bool isCpp = true)
            {
                return PathHelper.Combine(Binaries,
                    System.IO.Path.ChangeExtension($"clang{(isCpp ? "++" : "")}", SDK.GetExtension(BinaryType.Executable)));
            }

            /// <summary>
            /// For the tool ld, the name is aarch64-linux-android-ld, with .exe added only on a
            /// Windows host.
            /// </summary>
            public string GetGCCToolPath(string tool)
            {
                return PathHelper.Combine(Binaries,
                    System.IO.Path.ChangeExtension($"{SDK.Target}-{tool}", SDK.GetExtension(BinaryType.Executable)));
            }
            /// <summary>
            /// Returns the first match across LibraryPaths, or null when no allowed file exists.
            /// </summary>
            public string GetPathForLibrary(string libName, BinaryType allowed = BinaryType.SharedLibrary | BinaryType.StaticLibrary)
            {
                return SearchForLibrary(libName, LibraryPaths, allowed).FirstOrDefault();
            }
            /// <summary>
            /// Lazily yields every existing candidate, directory by directory, trying shared before
            /// static within each one. A lib prefix is added unless the name already starts with
            /// it, ignoring case, and extensions always come from Linux64 whatever the host.
            /// Example: c++ becomes libc++, then libc++.so and libc++.a are checked.
            /// </summary>
            IEnumerable<string> SearchForLibrary(string name, IEnumerable<string> paths, BinaryType allowed)
            {
                var maskList = new[]
                {
                    BinaryType.SharedLibrary,
                    BinaryType.StaticLibrary,
                };
                if (!name.ToLower().StartsWith("lib"))
                {
                    name = "lib" + name;
                }
                foreach (var path in paths)
                {
                    foreach (var mask in maskList)
                    {
                        if ((allowed & mask) == mask)
                        {
                            var file = PathHelper.Combine(path,
                                System.IO.Path.ChangeExtension(name, SDK.GetExtension(HostType.Linux64, mask)));
                            if (File.Exists(file))
                                yield return file;
                        }
                    }
                }
            }
            public IEnumerable<string> IncludePaths
            {
                get
                {
                    yield return PathHelper.Combine(SystemRoot, "stl", "libc++", "include");
                }
            }

            /// <summary>
            /// Searched in this order, so the libc++ library directory wins over the GCC library
            /// directory when both hold a match.
            /// </summary>
            public IEnumerable<string> LibraryPaths
            {
                get
                {
                    yield return PathHelper.Combine(SystemRoot, "stl", "libc++", "lib");
                    yield return PathHelper.Combine(Root, "lib", "gcc", "aarch64-linux-android", "4.9.x");
                }
            }
        }
        public class MabuTool : SDKTool
        {
            internal MabuTool(SDK sdk) : base(sdk)
            {
            }

            private string[] _ExtensionList { get { return new[] {"mpk", "zip"}; } }
            public string Path
            {
                get { return System.IO.Path.Combine(SDK.Path, System.IO.Path.ChangeExtension("mabu", GetScriptExtension(SDK.Host))); }
            }

            public IEnumerable<string> PackageExtensions { get { return _ExtensionList; } }
        }

        /// <summary>
        /// The prefix adds a subdirectory between the SDK root and tools/mldb. InternalTools passes
        /// internal, which gives internal/tools/mldb/mldb under the root, with .exe on Windows.
        /// </summary>
        public class MldbTool : SDKTool
        {
            private string _Prefix;
            internal MldbTool(SDK sdk, string prefix = "") : base(sdk)
            {
                _Prefix = prefix;
            }
            public string Path
            {
                get { return PathHelper.Combine(SDK.Path, _Prefix, "tools", "mldb", System.IO.Path.ChangeExtension("mldb", SDK.GetExtension(SDK.Host, BinaryType.Executable))); }
            }
        }

        /// <summary>
        /// Created by the SDK constructor only when an internal folder exists; otherwise
        /// SDK.Internal is null.
        /// </summary>
        public class InternalTools : SDKTool
        {
            public string Root { get { return PathHelper.Combine(SDK.Path, "internal"); } }
            private readonly MldbTool _Mldb;
            internal InternalTools(SDK sdk) : base(sdk)
            {
                _Mldb = new MldbTool(sdk, "internal");
            }

            public string CertPath { get { return PathHelper.Combine(Root, "ml_internal"); } }
            public MldbTool Mldb { get { return _Mldb; } }
        }
	}

	/// <summary>
	/// Every value is stored as a string in the editor's per-platform settings for the Lumin build
	/// target, so each property parses it and supplies its own default.
	/// </summary>
	public static class UserBuildSettings
	{
        private static string _RawGet(string key)
		{
			return EditorUserBuildSettings.GetPlatformSettings(BuildPipeline.GetBuildTargetName(BuildTarget.Lumin), key);
		}

		private static void _RawSet(string key, string value)
		{
			EditorUserBuildSettings.SetPlatformSettings(BuildPipeline.GetBuildTargetName(BuildTarget.Lumin), key, value);
		}

	    /// <summary>
	    /// True for any variation other than Release, including the Debug fallback used when the
	    /// stored value cannot be parsed.
	    /// </summary>
	    internal static bool isDevelopmentBuild
	    {
	        get { return buildVariation != LuminBuildVariation.Release; }
	    }

		public static LuminBuildVariation buildVariation
		{
			// A missing or unrecognised value makes Enum.Parse throw, and the catch turns that
			// into Debug.
			get { try { return (LuminBuildVariation)Enum.Parse(typeof(LuminBuildVariation), _RawGet("LuminBuildVariation")); } catch (Exception) { return LuminBuildVariation.Debug; } }
			set { _RawSet("LuminBuildVariation", value.ToString()); }
		}

		internal static bool copyMabuPackageFile
		{
			// Booleans are written in lowercase and read by exact comparison with true, so an
			// unset key reads as false.
			get { return _RawGet("CopyMabuPackageFile") == "true"; }
			set { _RawSet("CopyMabuPackageFile", value.ToString().ToLower()); }
		}

		internal static bool copyUnpackagedPlayer
		{
			get { return _RawGet("CopyUnpackagedPlayer") == "true"; }
			set { _RawSet("CopyUnpackagedPlayer", value.ToString().ToLower()); }
		}
		public static int debugPort
		{
			// Falls back to port 10000 when the stored value is missing or is not an integer.
			get { try { return int.Parse(_RawGet("MelreNixDebugPort")); } catch (Exception) { return 10000; } }
			set { _RawSet("MelreNixDebugPort", value.ToString()); }
		}

		public static bool isPackageDebuggable
		{
			get { return _RawGet("IsPackageDebuggable") == "true"; }
			set { _RawSet("IsPackageDebuggable", value.ToString().ToLower()); }
		}

		public static bool launchWithDebugger
		{
			get { return _RawGet("LaunchWithDebugger") == "true"; }
			set { _RawSet("LaunchWithDebugger", value.ToString().ToLower()); }
		}

		/// <summary>
		/// The EditorPrefs value takes precedence, and the platform setting is read only when that
		/// value is empty. The setter writes to EditorPrefs alone.
		/// </summary>
		public static string SDKPath
		{
            get
            {
                string _EditorPrefs = EditorPrefs.GetString(SDK.DirectoryPreferenceKey);
                if (!string.IsNullOrEmpty(_EditorPrefs))
                {
                    return _EditorPrefs;
                }
                return _RawGet("SDKPath");
            }
			set
			{
                EditorPrefs.SetString(SDK.DirectoryPreferenceKey,value);
            }
		}
	}
}
