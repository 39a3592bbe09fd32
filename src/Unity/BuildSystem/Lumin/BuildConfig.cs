/*
 * Supplies fixed native compiler and linker settings as lazily produced sequences of strings, so
 * nothing is built until a caller enumerates them. The path methods take an SDK root, append fixed
 * subdirectories and turn backslashes into forward slashes through CleanPath. Linker flags pass
 * through PrefixLinkerFlag, which by default wraps them in the "-Wl," form a compiler driver
 * forwards to the linker. GetLinkerLibraries turns the static and dynamic library lists into "-l"
 * options. Nothing is shared between calls, so they can run in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using UnityEditorInternal;


namespace Unity.BuildSystem.Lumin
{
public static class BuildConfig
{
    public static string ManagedTarget { get { return "LuminPlayer"; } }

    public static IEnumerable<string> GetCompilerDefines()
    {
        yield return "PLATFORM_LUMIN=1";
        yield return "LUMIN";
        yield return "LUMIN_64";
        yield return "ANDROID";
        yield return "__ANDROID__";
        yield return "__arm64__";
        yield return "NO_GETCONTEXT";
        yield return "IL2CPP_ENABLE_PLATFORM_THREAD_RENAME";
    }

    public static IEnumerable<string> GetStaticLibraries()
    {
        yield return "gcc";
    }

    public static IEnumerable<string> GetDynamicLibraries()
    {
        yield return "c++";
        yield return "c";
        yield return "m";
        yield return "dl";
    }

    public static IEnumerable<string> GetIncludePaths(string sdkPath)
    {
        // Joining happens before CleanPath, so a root of C:\sdk yields C:/sdk/include.
        yield return CleanPath(sdkPath + "/include");
        yield return CleanPath(sdkPath + "/lumin/stl/libc++/include");
        yield return CleanPath(sdkPath + "/lumin/usr/include");
    }

    public static IEnumerable<string> GetLinkerPaths(string sdkPath)
    {
        yield return CleanPath(sdkPath + "/lumin/stl/libc++/lib");
        yield return CleanPath(sdkPath + "/tools/toolchains/lib/gcc/aarch64-linux-android/4.9.x");
        yield return CleanPath(sdkPath + "/lumin/usr/lib");
        yield return CleanPath(sdkPath + "/lib/lumin");
    }

    public static IEnumerable<string> GetSharedCompilerLinkerFlags(string sdkPath)
    {
        yield return "-no-canonical-prefixes";
        yield return "-target aarch64-linux-android";
        // The sysroot and toolchain paths are quoted so an SDK root containing spaces stays a
        // single argument.
        yield return "--sysroot=\"" + CleanPath(sdkPath + "/lumin") + "\"";
        yield return "--gcc-toolchain=\"" + CleanPath(sdkPath + "/tools/toolchains") + "\"";
    }

    public static IEnumerable<string> GetCompilerFlags(string sdkPath)
    {
        yield return "-c";
        yield return "-fPIC";
        yield return "-fno-limit-debug-info";
        yield return "-fno-omit-frame-pointer";
        yield return "-fno-short-enums";
        yield return "-fno-strict-aliasing";
        yield return "-fdata-sections";
        yield return "-ffunction-sections";
        yield return "-fstack-protector-strong";
        yield return "-ftemplate-backtrace-limit=0";
        yield return "-funsigned-char";
        yield return "-funwind-tables";
        yield return "-fvisibility=hidden";
        yield return "-march=armv8-a";
        yield return "-mcpu=cortex-a57+crypto";
        yield return "-Wformat";
        yield return "-Wno-invalid-command-line-argument";
        yield return "-Wno-unused-command-line-argument";
        yield return "-Wno-inconsistent-missing-override";
        yield return "-Wno-comment";
        yield return "-Wno-format";
        yield return "-Wno-unknown-attributes";
        yield return "-Wno-tautological-pointer-compare";
        yield return "-stdlib=libc++";
        yield return "-nostdinc++";
    }

    /// <summary>
    /// With addPrefix false, each flag is returned unwrapped and keeps its spaces, so "-z now"
    /// stays one string.
    /// </summary>
    public static IEnumerable<string> GetLinkerFlags(string sdkPath, bool addPrefix = true)
    {
        yield return PrefixLinkerFlag(addPrefix, "-fPIE");
        yield return PrefixLinkerFlag(addPrefix, "-z noexecstack");
        yield return PrefixLinkerFlag(addPrefix, "-z nocopyreloc");
        yield return PrefixLinkerFlag(addPrefix, "-z relro");
        yield return PrefixLinkerFlag(addPrefix, "-z now");
        yield return PrefixLinkerFlag(addPrefix, "-z origin");
        yield return PrefixLinkerFlag(addPrefix, "--gc-sections");
        yield return PrefixLinkerFlag(addPrefix, "--warn-shared-textrel");
        yield return PrefixLinkerFlag(addPrefix, "--fatal-warnings");
        yield return PrefixLinkerFlag(addPrefix, "--build-id");
        yield return PrefixLinkerFlag(addPrefix, "--no-undefined");
        yield return PrefixLinkerFlag(addPrefix, "--enable-new-dtags");
        yield return PrefixLinkerFlag(addPrefix, "--no-as-needed");
        yield return PrefixLinkerFlag(addPrefix, "-rpath=$ORIGIN");
        // This flag is always returned as is, whatever addPrefix says.
        yield return PrefixLinkerFlag(false, "-nodefaultlibs");
    }

    /// <summary>
    /// With forceLinkerMode true this yields "-Bstatic", "-lgcc", "-Bdynamic", "-lc++", "-lc",
    /// "-lm", "-ldl"; with false it yields only the five "-l" options. The mode switches carry no
    /// "-Wl," prefix.
    /// </summary>
    public static IEnumerable<string> GetLinkerLibraries(bool forceLinkerMode = false)
    {
        if (forceLinkerMode) yield return "-Bstatic";
        foreach(var lib in GetStaticLibraries()) yield return string.Format("-l{0}", lib);
        // Switching back keeps the libraries that follow from being forced to link statically.
        if (forceLinkerMode) yield return "-Bdynamic";
        foreach(var lib in GetDynamicLibraries()) yield return string.Format("-l{0}", lib);
    }

    static string CleanPath(string path)
    {
        // Only backslashes change, so a root ending in "/" still gives "//include".
        return path.Replace(@"\", "/");
    }

    static string PrefixLinkerFlag(bool prefix, string flag)
    {
        // For example, "-z noexecstack" becomes "-Wl,-z,noexecstack", because "-Wl," splits its
        // argument at commas.
        return (prefix) ? "-Wl," + flag.Replace(" ", ",") : flag;
    }
}

}
