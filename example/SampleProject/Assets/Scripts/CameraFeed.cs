using UnityEngine.Lumin;

namespace SampleGame
{
    // Used in Main.unity: its level and privileges go into the manifest.
    [UsesLuminPlatformLevel(4)]
    [UsesLuminPrivilege("CameraCapture")]
    [UsesLuminPrivilege("Internet")]
    public class CameraFeed
    {
    }
}
