/*
 * Drives the Lumin post-build pipeline. PostProcessRunner holds an ordered list of tasks, runs
 * each one against a single shared PostProcessorContext, and forwards their progress events to one
 * progress display. The context carries build parameters and paths that some tasks read and others
 * fill in, such as the API level and permissions written by the requirements task. PackageFilter
 * pairs a directory with a file pattern and a search depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Unity.BuildSystem.Lumin;
using UnityEditor.Build.Reporting;
using UnityEditor.Lumin.PostProcessor.Tasks;
using UnityEngine;

namespace UnityEditor.Lumin.PostProcessor
{
    /// <summary>
    /// Tasks run strictly in the order they were added, so a task that reads context values written
    /// by another must be added after it.
    /// </summary>
    internal class PostProcessRunner
    {
        private List<IPostProcessorTask> _Tasks =
            new List<IPostProcessorTask>();

        private Utils.ProgressHelper _ProgressHelper =
            new Utils.ProgressHelper();

        /// <summary>
        /// Subscribing here routes every progress update the task emits to UpdateProgress, before
        /// the task is ever run.
        /// </summary>
        public void AddNextTask( IPostProcessorTask task )
        {
            task.OnProgress += UpdateProgress;

            _Tasks.Add( task );
        }

        public void RunAllTasks( PostProcessorContext context )
        {
            // The helper is sized to the task count before the loop, and each task advances it
            // with one Step call just before it executes.
            _ProgressHelper.Reset( _Tasks.Count );
            foreach( var task in _Tasks )
            {
                _ProgressHelper.Step( task.Name, "Beginning Task" );
                // An exception from a task leaves the loop, so later tasks do not run.
                task.Execute( context );
            }
        }

        private void UpdateProgress( IPostProcessorTask task,
                                             ProgressUpdate update )
        {
            // Messages are shown under the emitting task's name; the update's PercentComplete is
            // not passed on.
            _ProgressHelper.Show( task.Name, update.Message );
        }
      }
}

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
        /// <summary>
        /// A value describing which files to pick from a directory. The setters are private, so the
        /// constructors fix all three values.
        /// </summary>
        public struct PackageFilter
        {
            public string Directory
            {
                get;
                private set;
            }

            public string FilePattern
            {
                get;
                private set;
            }

            public SearchOption SearchOption
            {
                get;
                private set;
            }

            internal PackageFilter( string dir, string pattern,
                                           SearchOption so )
            {
                Directory = dir;
                FilePattern = pattern;
                SearchOption = so;
            }

            /// <summary>
            /// Shorthand that matches every file. PackageFilter("Plugins", true) gives pattern "*"
            /// with SearchOption.AllDirectories, while the default false gives TopDirectoryOnly.
            /// </summary>
            public PackageFilter( string dir, bool recursive = false )
                : this( dir, "*",
                               ( recursive )
                                     ? SearchOption.AllDirectories
                                     : SearchOption.TopDirectoryOnly )
            {
            }

            /// <summary>
            /// Uses the same bool-to-SearchOption mapping with an explicit pattern. For example,
            /// ("Data", "*.dll") keeps only the top-level .dll files.
            /// </summary>
            public PackageFilter( string dir, string pattern,
                                         bool recursive = false )
                : this( dir, pattern,
                               ( recursive )
                                     ? SearchOption.AllDirectories
                                     : SearchOption.TopDirectoryOnly )
            {
            }
        }
}

namespace UnityEditor.Lumin.PostProcessor
{
        /// <summary>
        /// A Data Model Object encapsulating the 
        /// conceivable arguments  required for doing a full build
        /// We Derive useful data for the device packaging tool
        /// from these arguments. 
        /// </summary>
        /// <remarks>
        /// Arguments include: Install Path, Install Package Name, 
        ///</remarks>
        public class PostProcessorContext
        {
            #region Build Parameters

            /// <summary>
            /// What version of the Lumin SDK are we building against?
            /// </summary>
            public SDK SDK;

            /// <summary>
            /// Should the built package be run as soon as
            /// complete (and deployed)?
            /// </summary>
            public bool AutoRunPlayer;

            /// <summary>
            /// The report hold useful information about the build that 
            /// transpired, including its output.
            /// </summary>
            public BuildReport BuildReport;

            /// <summary>
            /// The target we are building this session.
            /// (we'll always want to use Lumin)
            /// </summary>
            public BuildTarget BuildTarget;

            /// <summary>
            /// Do we want to output a debugging package 
            /// </summary>
            public bool DebuggablePackage;

            /// <summary>
            /// Should we install, all the files that we just packaged, into 
            /// the main builds folder. 
            /// </summary>
            public bool InstallInBuildsFolder;

            /// <summary>
            ///  This is inferred from the platform that we are building to 
            ///  and the root project path.
            /// </summary>
            public string InstallPath;

            /// <summary>
            /// This is the package we created in the unity internals.
            /// We'reinterested in the pathwhere  it was generated. 
            /// </summary>
            public string PlayerPackage;

            /// <summary>
            /// Tell the lumin players that we want to get an 
            /// initial connection when it starts.
            /// </summary>
            public bool ConnectWithProfiler;

            /// <summary>
            /// A flag we might not need just yet. 
            /// To be used for building faster (for some definition of that)
            /// </summary>
            public bool IncrementalBuild;

            /// <summary>
            /// This is the path where we want to put our package 
            /// file (where we'll need to install to the device) 
            /// </summary>
            public string InstallPackageFile;

            /// <summary>
            /// Where in the build folder should we put all the classes AND resources 
            /// used to build this Lumin  Package.
            /// </summary>
            public string StagingArea;

            /// <summary>
            /// Where is the root of all the data that we are wrapping into this build?
            /// This includes all the resources and scenes we are packaging thus far
            /// </summary>
            public string StagingAreaData;

            /// <summary>
            /// Where in the build folder are all the dlls and the beginning bootstrapping 
            /// binary packaged. 
            /// </summary>
            public string StagingAreaDataManaged;

            /// <summary>
            /// The path (inside the outer build folder) of the certificates.
            /// </summary>
            public string MabuCertificates;

            /// <summary>
            /// Full executable (it's not compiled we just push C#  
            /// inside) binary (architecture) independent package.
            /// There is also the MPK
            /// </summary>
            public string CompFile;

            public string CompFilePath;

            /// <summary>
            /// This is where we where we'll find the package that we 
            /// created in the outside Lumin  environment.
            /// Once again this does not contain any binary (architecture)
            /// dependant code. 
            /// </summary>
            public string PackageFile;

            /// <summary>
            /// This might be inferred from the PackagePath.
            /// </summary>
            public string PackageName;

            public OptimizationLevel OptimizationLevel;

            /// <summary>
            /// Records class usage for the build; IL2CPPCodeGenTask passes it to RunIl2Cpp.
            /// </summary>
            internal RuntimeClassRegistry UsedClassRegistry;

            /// <summary>
            /// What permissions should the outside packaging environment
            /// be adding to our manifest?
            /// </summary>
            public string[] RequiredPermissions;

            /// <summary>
            /// What APILevel can we grab for this project?
            /// </summary>
            public uint PlatformAPILevel;
            #endregion

            #region Build Folder Defaults

            /// <summary>
            /// Where is this project that I need to build for Lumin? 
            /// Set to the default (inferred) value when none is given. 
            /// </summary>
            private string _FullyQualifiedProjectRoot;

            /// <summary>
            /// Resolved lazily from the folder above Application.dataPath, so
            /// "/Projects/Game/Assets" gives "/Projects/Game". The result is cached, and assigning
            /// null makes the next read recompute the default.
            /// </summary>
            public string FullyQualifiedProjectRoot
            {
                get
                {
                    if( null == _FullyQualifiedProjectRoot )
                    {
                        var dirInfo = Directory.GetParent( Application.dataPath );
                        _FullyQualifiedProjectRoot = dirInfo.FullName;
                    }

                    return ( _FullyQualifiedProjectRoot );
                }

                set
                {
                    _FullyQualifiedProjectRoot = value;
                }
            }

            /// <summary>
            /// A fixed relative path, "Library" and "Mabu" joined with the platform separator.
            /// DeployBuildTask converts it with ToSystemPath and looks under its ".out" folder for
            /// the built package.
            /// </summary>
            public string MabuStaging
            {
                get
                {
                    return Path.Combine( "Library", "Mabu" );
                }
            }

            #endregion

      }
}
