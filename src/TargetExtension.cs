/*
 * Plugs the Lumin target into the editor's platform-module system. TargetExtension supplies the
 * compilation, scripting, post-build, settings, build-window, plugin-importer and preference
 * extensions. It caches the editor-facing ones so each is created at most once per module
 * instance. LuminBuildPostprocessor is the post-build entry point: it gives the package extension,
 * decides whether the build is incremental and passes the real work to PostProcessLumin.
 * ScriptingImplementations limits the target to IL2CPP.
 */
using System;
using UnityEditor;
using UnityEditor.Modules;

namespace UnityEditor.Lumin
{
    using Extensions;
	class TargetExtension : DefaultPlatformSupportModule
	{
		private LuminBuildWindowEditorExtension buildEditor;
		private LuminPluginImporterExtension pluginImporterExtension;
		private LuminSettingsEditorExtension settingsEditor;
        private LuminPreferenceWindowExtension preferenceWindowExtension;

		public TargetExtension()
		{
			compilationExtension = new LuminCompilationExtension();
		}

		public override string JamTarget { get { return "LuminEditorExtensions"; } }
		public override string TargetName { get { return "Lumin"; } }
		public override string[] AssemblyReferencesForUserScripts { get { return new string[]{}; } }

		public override IScriptingImplementations CreateScriptingImplementations() { return new ScriptingImplementations(); }
		public override IBuildPostprocessor CreateBuildPostprocessor() { return new LuminBuildPostprocessor(); }
		public override ISettingEditorExtension CreateSettingsEditorExtension()
		{
			return GetOrCreate<LuminSettingsEditorExtension, ISettingEditorExtension>(ref settingsEditor);
		}

		public override IBuildWindowExtension CreateBuildWindowExtension()
		{
			return GetOrCreate<LuminBuildWindowEditorExtension, IBuildWindowExtension>(ref buildEditor);
		}

		public override IPluginImporterExtension CreatePluginImporterExtension()
		{
			return GetOrCreate<LuminPluginImporterExtension, IPluginImporterExtension>(ref pluginImporterExtension);
		}

        public override IPreferenceWindowExtension CreatePreferenceWindowExtension()
        {
            return GetOrCreate<LuminPreferenceWindowExtension, IPreferenceWindowExtension>(ref preferenceWindowExtension);
        }
        /// <summary>
        /// Creates the extension on first request and stores it in the caller's field through ref,
        /// so later Create calls return that same instance. The constraint lets the concrete class
        /// be returned as its interface.
        /// </summary>
        private TIface GetOrCreate<TClass, TIface>(ref TClass localStorage) where TClass : TIface, new()
        {
            if (localStorage == null)
                localStorage = new TClass();
            return localStorage;
        }
	}

	class LuminBuildPostprocessor : DefaultBuildPostprocessor
	{
	    public override string GetExtension(BuildTarget target, BuildOptions options)
	    {
	        return "mpk";
	    }

	    public override void PostProcess(BuildPostProcessArgs args)
	    {
	        // The build counts as incremental only when both Development and BuildScriptsOnly are
	        // set. Either flag alone gives a full post-process.
	        bool incremental = args.options.HasFlag(BuildOptions.Development) && args.options.HasFlag(BuildOptions.BuildScriptsOnly);
            // A new PostProcessLumin is made for each build, so its task list starts from the
            // fixed set every time and the run task is added at most once.
            new PostProcessLumin().PostProcess(args, incremental);
		}

		public override void LaunchPlayer(BuildLaunchPlayerArgs args)
		{
			throw new NotSupportedException();
		}

		public override bool SupportsInstallInBuildFolder()
		{
			return true;
		}
	}

	class ScriptingImplementations : UnityEditor.Modules.IScriptingImplementations
	{
		public bool AllowIL2CPPCompilerConfigurationSelection()
		{
			return false;
		}

		public ScriptingImplementation[] Supported()
		{
			return new [] { ScriptingImplementation.IL2CPP };
		}

		public ScriptingImplementation[] Enabled()
		{
			return new [] { ScriptingImplementation.IL2CPP };
		}
	}
}
