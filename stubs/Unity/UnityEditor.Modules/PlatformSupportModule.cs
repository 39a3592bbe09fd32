// Stand-in for the editor's API: the interfaces a platform module implements and the default
// bases it derives from. The editor creates the module and asks it for each extension.
using UnityEditor.Build.Reporting;

namespace UnityEditor.Modules
{
    /// <summary>
    /// Unity's interface declares more members than this stub, such as OnLoad and OnActivate. Here
    /// only the listed ones exist.
    /// </summary>
    public interface IPlatformSupportModule
    {
        string TargetName { get; }
        string JamTarget { get; }
        string[] AssemblyReferencesForUserScripts { get; }
        ICompilationExtension CreateCompilationExtension();
        IScriptingImplementations CreateScriptingImplementations();
        IBuildPostprocessor CreateBuildPostprocessor();
        ISettingEditorExtension CreateSettingsEditorExtension();
        IBuildWindowExtension CreateBuildWindowExtension();
        IPluginImporterExtension CreatePluginImporterExtension();
        IPreferenceWindowExtension CreatePreferenceWindowExtension();
    }

    public abstract class DefaultPlatformSupportModule : IPlatformSupportModule
    {
        protected ICompilationExtension compilationExtension;

        public abstract string TargetName { get; }
        public abstract string JamTarget { get; }
        public virtual string[] AssemblyReferencesForUserScripts { get { return new string[0]; } }
        public virtual ICompilationExtension CreateCompilationExtension() { return compilationExtension ?? new DefaultCompilationExtension(); }
        public virtual IScriptingImplementations CreateScriptingImplementations() { return null; }
        public virtual IBuildPostprocessor CreateBuildPostprocessor() { return null; }
        public virtual ISettingEditorExtension CreateSettingsEditorExtension() { return null; }
        public virtual IBuildWindowExtension CreateBuildWindowExtension() { return null; }
        public virtual IPluginImporterExtension CreatePluginImporterExtension() { return null; }
        public virtual IPreferenceWindowExtension CreatePreferenceWindowExtension() { return null; }
    }

    public interface ICompilationExtension { }

    public class DefaultCompilationExtension : ICompilationExtension { }

    public interface IScriptingImplementations
    {
        ScriptingImplementation[] Supported();
        ScriptingImplementation[] Enabled();
        bool AllowIL2CPPCompilerConfigurationSelection();
    }

    public class BuildPostProcessArgs
    {
        public BuildTarget target;
        public string stagingAreaData;
        public string stagingArea;
        public string stagingAreaDataManaged;
        public string playerPackage;
        public string installPath;
        public BuildOptions options;
        public RuntimeClassRegistry usedClassRegistry;
        public BuildReport report;
    }

    public class BuildLaunchPlayerArgs
    {
        public BuildTarget target;
        public string playerPackage;
        public string installPath;
        public BuildOptions options;
    }

    /// <summary>
    /// Unity's post-processor interface has more members than this stub, such as PrepareForBuild
    /// and SupportsScriptsOnlyBuild.
    /// </summary>
    public interface IBuildPostprocessor
    {
        void LaunchPlayer(BuildLaunchPlayerArgs args);
        void PostProcess(BuildPostProcessArgs args);
        bool SupportsInstallInBuildFolder();
        string GetExtension(BuildTarget target, BuildOptions options);
    }

    public abstract class DefaultBuildPostprocessor : IBuildPostprocessor
    {
        public virtual void LaunchPlayer(BuildLaunchPlayerArgs args) { }
        public virtual void PostProcess(BuildPostProcessArgs args) { }
        public virtual bool SupportsInstallInBuildFolder() { return false; }
        public virtual string GetExtension(BuildTarget target, BuildOptions options) { return string.Empty; }
    }

    /// <summary>The platform's section of the Player Settings window.</summary>
    public interface ISettingEditorExtension
    {
        bool HasPublishSection();
        void PublishSectionGUI();
    }

    public abstract class DefaultPlayerSettingsEditorExtension : ISettingEditorExtension
    {
        public virtual bool HasPublishSection() { return false; }
        public virtual void PublishSectionGUI() { }
    }

    /// <summary>The platform's section of the Build Settings window.</summary>
    public interface IBuildWindowExtension
    {
        void ShowPlatformBuildOptions();
        void ShowInternalPlatformBuildOptions();
        bool ShouldDrawDevelopmentPlayerCheckbox();
        bool ShouldDrawForceOptimizeScriptsCheckbox();
        bool ShouldDrawScriptDebuggingCheckbox();
    }

    public abstract class DefaultBuildWindowExtension : IBuildWindowExtension
    {
        public virtual void ShowPlatformBuildOptions() { }
        public virtual void ShowInternalPlatformBuildOptions() { }
        public virtual bool ShouldDrawDevelopmentPlayerCheckbox() { return true; }
        public virtual bool ShouldDrawForceOptimizeScriptsCheckbox() { return false; }
        public virtual bool ShouldDrawScriptDebuggingCheckbox() { return false; }
    }

    /// <summary>The platform's section of Preferences &gt; External Tools.</summary>
    public interface IPreferenceWindowExtension
    {
        void ReadPreferences();
        void WritePreferences();
        bool HasExternalApplications();
        void ShowExternalApplications();
    }

    public class RemoteAddress
    {
        public string ip;
        public int port;
    }

    public interface IDevice
    {
        RemoteAddress StartRemoteSupport();
        void StopRemoteSupport();
        RemoteAddress StartPlayerConnectionSupport();
        void StopPlayerConnectionSupport();
    }
}
