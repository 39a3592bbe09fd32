// Stand-in for the editor's API: plug-in importers and the build player's helpers. A plug-in's
// platform comes from its folder: Assets/Plugins/<Platform>/ is that platform, a file directly
// under Assets/Plugins is for any platform.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using UnityEngine;

namespace UnityEditor
{
    /// <summary>
    /// Finds plug-ins by scanning Assets/Plugins for .so, .a and .dll files only, sorted by ordinal
    /// path, where Unity lists every imported plug-in by its import settings. The platform is the
    /// third path segment, so Assets/Plugins/Lumin/libfoo.so gives Lumin, while
    /// Assets/Plugins/libfoo.so has only three segments and gives null.
    /// </summary>
    public class PluginImporter
    {
        private static readonly string[] kPluginExtensions = { ".so", ".a", ".dll" };

        public struct PluginDesc
        {
            public string pluginPath;
            public string architecture;
        }

        /// <summary>Project-relative path with forward slashes, such as Assets/Plugins/Lumin/libfoo.so.</summary>
        public readonly string assetPath;

        private PluginImporter(string assetPath) { this.assetPath = assetPath; }

        private string PlatformFolder
        {
            get
            {
                var parts = assetPath.Split('/');
                return parts.Length > 3 ? parts[2] : null;
            }
        }

        public bool GetCompatibleWithAnyPlatform() { return PlatformFolder == null; }

        public bool GetCompatibleWithPlatform(BuildTarget target) { return PlatformFolder == BuildPipeline.GetBuildTargetName(target); }

        public static PluginImporter[] GetAllImporters()
        {
            var root = Path.Combine(Application.dataPath, "Plugins");
            if (!Directory.Exists(root)) return new PluginImporter[0];
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .Where(f => kPluginExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new PluginImporter("Assets/" + Path.GetRelativePath(Application.dataPath, f).Replace('\\', '/')))
                .ToArray();
        }

        public static PluginImporter[] GetImporters(BuildTarget platform)
        {
            return GetAllImporters().Where(p => p.GetCompatibleWithAnyPlatform() || p.GetCompatibleWithPlatform(platform)).ToArray();
        }

        /// <summary>The stand-in editor has no editor-extension plug-ins for any platform.</summary>
        public static PluginDesc[] GetExtensionPlugins(BuildTarget target) { return new PluginDesc[0]; }
    }

    public static class PostprocessBuildPlayer
    {
        public static void InstallStreamingAssets(string stagingAreaDataPath)
        {
            var source = Path.Combine(Application.dataPath, "StreamingAssets");
            if (Directory.Exists(source))
                FileUtil.CopyFileOrDirectory(source, Path.Combine(stagingAreaDataPath, "StreamingAssets"));
        }
    }

    /// <summary>The classes the build uses; handed from the build to IL2CPP.</summary>
    public class RuntimeClassRegistry { }

    /// <summary>Reads the type references of the assemblies in a folder.</summary>
    public class AssemblyReferenceChecker
    {
        private readonly HashSet<string> m_ReferencedTypes = new HashSet<string>();

        /// <summary>
        /// collectMethods and progressValue are ignored here, and only type references are
        /// gathered.
        /// </summary>
        public void CollectReferences(string path, bool collectMethods, float progressValue, bool ignoreSystemDlls)
        {
            foreach (var file in Directory.GetFiles(path, "*.dll"))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (ignoreSystemDlls && (name.StartsWith("System") || name == "mscorlib" || name == "netstandard")) continue;
                using (var pe = new PEReader(File.OpenRead(file)))
                {
                    var reader = pe.GetMetadataReader();
                    foreach (var handle in reader.TypeReferences)
                    {
                        var type = reader.GetTypeReference(handle);
                        var ns = reader.GetString(type.Namespace);
                        m_ReferencedTypes.Add((ns.Length > 0 ? ns + "." : "") + reader.GetString(type.Name));
                    }
                }
            }
        }

        public bool HasReferenceToType(string typeName) { return m_ReferencedTypes.Contains(typeName); }
    }
}
