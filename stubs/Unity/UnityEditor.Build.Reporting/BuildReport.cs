// Stand-in for the editor's API: the report a build hands to the post-processor.
namespace UnityEditor.Build.Reporting
{
    public class BuildReport { }
}
