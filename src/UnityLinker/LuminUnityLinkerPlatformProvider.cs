/*
 * Tells the IL2CPP linker step that the platform is named "Lumin" and that engine code stripping
 * is not supported for it.
 */
using UnityEditorInternal;

namespace UnityEditor.Lumin.UnityLinker
{
  internal class LuminUnityLinkerPlatformProvider : BaseUnityLinkerPlatformProvider
  {
    public override bool supportsEngineStripping
    {
      get
      {
        return false;
      }
    }

    public override string Platform
    {
      get
      {
        return "Lumin";
      }
    }

    public LuminUnityLinkerPlatformProvider(BuildTarget target)
      : base(target)
    {
    }
  }
}
