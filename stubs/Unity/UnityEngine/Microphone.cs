// Stand-in for the editor's API: UnityEngine's microphone, an engine type whose use in a build
// implies a privilege. This machine has no microphone, so the list of devices is empty.
namespace UnityEngine
{
    public sealed class Microphone
    {
        public static string[] devices { get { return new string[0]; } }
    }
}
