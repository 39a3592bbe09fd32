/*
 * Configures IL2CPP native compilation for the Lumin ARM64 target. It keeps its build cache in the
 * project's Library folder and adds arguments for verbose output and statistics written to
 * Library/il2cpp_stats.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEditor.Utils;
using UnityEditorInternal;

namespace UnityEditor.Lumin.IL2CPP {
  public class LuminIl2CppNativeCodeBuilder : Il2CppNativeCodeBuilder {
    public LuminIl2CppNativeCodeBuilder (string baselibLibraryDirectory) : base(baselibLibraryDirectory) { }

    public override string CompilerPlatform { get { return "Lumin"; } }
    public override string CompilerArchitecture { get { return "ARM64"; } }
    /// <summary>
    /// dataPath is the Assets folder, so ".." reaches the project root.
    /// </summary>
    public override string CacheDirectory { get { return Paths.Combine(Path.GetFullPath(UnityEngine.Application.dataPath), @"..", "Library", "il2cpp_cache"); } }

    public override IEnumerable<String> AdditionalIl2CPPArguments
    {
      get
      {
        yield return "--verbose";
        yield return "--enable-stats";
        // The path is quoted so that a project path containing spaces stays a single argument.
        yield return "--stats-output-dir=\"" + UnityEngine.Application.dataPath + "/../Library/il2cpp_stats\"";
      }
    }
  }
}
