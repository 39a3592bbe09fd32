// Stand-in for the editor's API: batch-mode detection and the IL2CPP and linker hooks. The stand-in
// does not translate or compile C++: RunIl2Cpp writes a blank native library placeholder where the
// platform provider names it and the metadata file that lists the staged assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Build.Reporting;
using UnityEngine;

namespace UnityEditorInternal
{
    /// <summary>
    /// Batch mode is detected from the process's command-line arguments. RunIl2Cpp ignores
    /// usedClasses and writes its output to an Il2Cpp folder beside the staging data, so
    /// Temp/Staging/Data gives Temp/Staging/Il2Cpp. It calls the hook only after the metadata list
    /// is written. The copy helpers read Resources and Metadata back from that folder; this stub
    /// writes no Resources, so nothing is copied from there unless the hook adds it.
    /// </summary>
    public static class InternalEditorUtility
    {
        public static bool inBatchMode { get { return Environment.GetCommandLineArgs().Contains("-batchmode"); } }
    }

    public abstract class Il2CppNativeCodeBuilder
    {
        public readonly string baselibLibraryDirectory;

        protected Il2CppNativeCodeBuilder(string baselibLibraryDirectory) { this.baselibLibraryDirectory = baselibLibraryDirectory; }

        public abstract string CompilerPlatform { get; }
        public abstract string CompilerArchitecture { get; }
        public virtual string CacheDirectory { get { return Path.Combine("Library", "il2cpp_cache"); } }
        public virtual IEnumerable<string> AdditionalIl2CPPArguments { get { return new string[0]; } }
    }

    public abstract class BaseUnityLinkerPlatformProvider
    {
        public readonly BuildTarget target;

        protected BaseUnityLinkerPlatformProvider(BuildTarget target) { this.target = target; }

        public abstract string Platform { get; }
        public virtual bool supportsEngineStripping { get { return true; } }
    }

    public abstract class BaseIl2CppPlatformProvider
    {
        public readonly BuildTarget target;
        public readonly string libraryFolder;
        public readonly BuildReport buildReport;
        public readonly string baselibLibraryDirectory;

        protected BaseIl2CppPlatformProvider(BuildTarget target, string libraryFolder, BuildReport buildReport, string baselibLibraryDirectory)
        {
            this.target = target;
            this.libraryFolder = libraryFolder;
            this.buildReport = buildReport;
            this.baselibLibraryDirectory = baselibLibraryDirectory;
        }

        public virtual bool enableStackTraces { get { return false; } }
        public virtual string[] includePaths { get { return new string[0]; } }
        public virtual string nativeLibraryFileName { get { return null; } }
        public virtual bool supportsManagedDebugging { get { return true; } }
        public virtual Il2CppNativeCodeBuilder CreateIl2CppNativeCodeBuilder() { return null; }
        public abstract BaseUnityLinkerPlatformProvider CreateUnityLinkerPlatformProvider();
    }

    public static class IL2CPPUtils
    {
        private static string OutputDir(string stagingAreaData) { return Path.Combine(Path.GetDirectoryName(stagingAreaData), "Il2Cpp"); }

        public static void RunIl2Cpp(string stagingAreaData, BaseIl2CppPlatformProvider platformProvider, Action<string> modifyOutputBeforeCompile, RuntimeClassRegistry usedClasses)
        {
            var builder = platformProvider.CreateIl2CppNativeCodeBuilder();
            var linker = platformProvider.CreateUnityLinkerPlatformProvider();
            Debug.Log($"il2cpp: {builder.CompilerPlatform}/{builder.CompilerArchitecture} for {linker.Platform} {string.Join(" ", builder.AdditionalIl2CPPArguments)}");
            Directory.CreateDirectory(builder.CacheDirectory);

            var assemblies = Directory.GetFiles(Path.Combine(stagingAreaData, "Managed"), "*.dll").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal);
            var metadataDir = Path.Combine(OutputDir(stagingAreaData), "Metadata");
            Directory.CreateDirectory(metadataDir);
            File.WriteAllLines(Path.Combine(metadataDir, "global-metadata.dat"), assemblies);
            if (modifyOutputBeforeCompile != null) modifyOutputBeforeCompile(OutputDir(stagingAreaData));

            var nativeDir = Path.Combine(stagingAreaData, "Native");
            Directory.CreateDirectory(nativeDir);
            File.WriteAllBytes(Path.Combine(nativeDir, platformProvider.nativeLibraryFileName), new byte[0]);
        }

        public static void CopyEmbeddedResourceFiles(string stagingAreaData, string destinationFolder)
        {
            CopyFolderContents(Path.Combine(OutputDir(stagingAreaData), "Resources"), destinationFolder);
        }

        public static void CopyMetadataFiles(string stagingAreaData, string metadataFolder)
        {
            CopyFolderContents(Path.Combine(OutputDir(stagingAreaData), "Metadata"), metadataFolder);
        }

        public static void CopySymmapFile(string nativeDir, string destinationFolder)
        {
            var symmap = Path.Combine(nativeDir, "SymbolMap");
            if (File.Exists(symmap)) File.Copy(symmap, Path.Combine(destinationFolder, "SymbolMap"), true);
        }

        private static void CopyFolderContents(string source, string dest)
        {
            if (!Directory.Exists(source)) return;
            Directory.CreateDirectory(dest);
            foreach (var entry in Directory.EnumerateFileSystemEntries(source))
                FileUtil.CopyFileOrDirectory(entry, Path.Combine(dest, Path.GetFileName(entry)));
        }
    }
}
