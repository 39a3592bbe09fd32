/*
 * Supplies Lumin's IL2CPP platform settings. It enables stack traces, adds no include paths, names
 * the native output libil2cpp.so and turns off managed debugging. It also creates the Lumin native
 * code builder with the same baselib directory, and a Lumin linker provider for the same target.
 */
using System.IO;

using UnityEditor.Build.Reporting;
using UnityEditor.Lumin.UnityLinker;

using UnityEditorInternal;

namespace UnityEditor.Lumin.IL2CPP {
  internal class LuminIl2CppPlatformProvider : BaseIl2CppPlatformProvider {
    /// <summary>
    /// The il2cpp tools are looked up under "Tools/il2cpp" inside dataFolder.
    /// </summary>
    public LuminIl2CppPlatformProvider (BuildTarget target, string dataFolder, BuildReport report, string baselibLibraryDirectory) :
      base(target, Path.Combine(dataFolder, @"Tools/il2cpp"), report, baselibLibraryDirectory) { }

    public override bool enableStackTraces { get { return true; } }
    public override string[] includePaths  { get { return new string[] { }; } }
    public override string nativeLibraryFileName { get { return @"libil2cpp.so"; } }
    public override bool supportsManagedDebugging { get { return false; } }
    public override Il2CppNativeCodeBuilder CreateIl2CppNativeCodeBuilder () { return new LuminIl2CppNativeCodeBuilder(baselibLibraryDirectory); }

    public override BaseUnityLinkerPlatformProvider CreateUnityLinkerPlatformProvider()
    {
      return new LuminUnityLinkerPlatformProvider(target);
    }
  }
}
