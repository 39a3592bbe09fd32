using UnityEngine.Lumin;

namespace SampleGame
{
    // In no scene and referenced by nothing: the build leaves its level and privilege out.
    [UsesLuminPlatformLevel(6)]
    [UsesLuminPrivilege("AudioCaptureMic")]
    public class VoiceNotes
    {
    }
}
