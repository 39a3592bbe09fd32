/*
 * Runs the Lumin post-build pipeline. The constructor registers a fixed chain of tasks on a
 * PostProcessRunner. PostProcess then fills a shared PostProcessorContext from the build arguments
 * and options and appends a run task if auto-run is requested. It then runs the tasks against that
 * context in the order they were added. Any exception that escapes the runner is reported through
 * a fatal build-failure dialog.
 */
using System;
using System.IO;
using UnityEditor.Lumin.PostProcessor;
using UnityEditor.Lumin.PostProcessor.Tasks;
using UnityEditor.Lumin.Utils;
using UnityEditor.Modules;
using UnityEngine;

namespace UnityEditor.Lumin
{
	/// <summary>
	/// Lumin post-processing task manager.
	/// </summary>
	class PostProcessLumin
	{
		private readonly PostProcessorContext _Context;
		private readonly PostProcessRunner _Runner;

        public PostProcessLumin()
        {
            _Context = new PostProcessorContext();
            _Runner = new PostProcessRunner();
            InitializeTasks();
        }

        void InitializeContext(BuildPostProcessArgs args, bool incremental)
        {
            bool installInBuildsFolder = args.options.HasFlag(BuildOptions.InstallInBuildFolder);
            bool debugPackage = args.options.HasFlag(BuildOptions.Development);
            // The package is debuggable if this is a Development build, or if the stored user
            // setting asks for it even in a release build.
            bool isDevelopmentBuild = debugPackage || UserBuildSettings.isPackageDebuggable;
            // Outside source builds, the stored build variation is overwritten to follow this
            // build's Development flag.
            if (!Unsupported.IsSourceBuild())
            {
                UserBuildSettings.buildVariation = debugPackage ? LuminBuildVariation.Debug : LuminBuildVariation.Release;
            }
            _Context.AutoRunPlayer = args.options.HasFlag(BuildOptions.AutoRunPlayer);
            _Context.BuildReport = args.report;
            _Context.BuildTarget = args.target;
            _Context.ConnectWithProfiler = args.options.HasFlag(BuildOptions.ConnectWithProfiler);
            _Context.DebuggablePackage = isDevelopmentBuild;
            _Context.InstallInBuildsFolder = installInBuildsFolder;
            _Context.IncrementalBuild = incremental;
            // InstallPath is the folder that holds the package, while InstallPackageFile keeps the
            // full output path given by the build.
            _Context.InstallPath = Path.GetDirectoryName(args.installPath);
            _Context.InstallPackageFile = args.installPath;
            _Context.PlatformAPILevel = 2;
            _Context.PackageName = "";
            _Context.PlayerPackage = args.playerPackage;
            _Context.RequiredPermissions = new[]
            {
                "LowLatencyLightwear",
            };
            _Context.StagingArea = args.stagingArea;
            _Context.StagingAreaData = args.stagingAreaData;
            _Context.StagingAreaDataManaged = args.stagingAreaDataManaged;
            _Context.UsedClassRegistry = args.usedClassRegistry;
        }

        /// <summary>
        /// Order matters: the verification tasks run before code generation, and packaging runs
        /// before deploy.
        /// </summary>
        void InitializeTasks()
        {
            _Runner.AddNextTask(new VerifyMLSDKTask());
            _Runner.AddNextTask(new VerifyPackageName());
            _Runner.AddNextTask(new VerifyDeviceTask());
            _Runner.AddNextTask(new TerminateExistingInstance());
            _Runner.AddNextTask(new InstallStreamingAssetsTask());
            _Runner.AddNextTask(new ExtractPlatformRequirementsTask());
            _Runner.AddNextTask(new IL2CPPCodeGenTask());
            _Runner.AddNextTask(new BundlePluginsTask());
            _Runner.AddNextTask(new CopyResourcesTask());
            _Runner.AddNextTask(new GenerateIconTask());
            _Runner.AddNextTask(new PackageBuildTask());
            _Runner.AddNextTask(new DeployBuildTask());
        }

	    public void PostProcess(BuildPostProcessArgs args, bool incremental = false)
		{
            InitializeContext(args, incremental);

			try
			{
				// The run task is appended after the fixed tasks, so the player is started only
				// after packaging and deploy have run.
				if (_Context.AutoRunPlayer)
				{
					_Runner.AddNextTask(new RunBuildTask());
				}

				_Runner.RunAllTasks(_Context);
			}
			catch (ManifestBuildFailure e)
			{
				DialogHelper.Fatal("Build failure", e.Message, e);
			}
			catch (CommandInvokationFailure e)
			{
				// For command failures, the full message and stack trace go to the console, while
				// the dialog shows only the short HighLevelMessage and points to the console.
				UnityEngine.Debug.LogError(string.Format("{0}\n{1}", e.Message, e.StackTrace));
				DialogHelper.Fatal("Build failure", e.HighLevelMessage + DialogHelper.ConsoleMessage, e);
			}
			catch (Exception e)
			{
				DialogHelper.Fatal("Build failure", e.Message + DialogHelper.ConsoleMessage, e);
			}
		}
	}
}
