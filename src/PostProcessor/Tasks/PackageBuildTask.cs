/*
 * Copies the player binary for the selected build variation into the staging area. It then either
 * moves the staged Data folder into the local build tree or packages the build. Packaging walks a
 * lazy list of file filters, records each matching file in a component list written as
 * assets.comp, writes a .package file that uses that component, merges the manifest beside them
 * and runs the mabu tool. Execute must fill the three fields from the context first, because the
 * filter and file-list helpers read them. The mabu output is saved to a text file, and its
 * warnings are gathered into one log entry.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

using Utils = UnityEditor.Lumin.Utils;
using UnityEditor.Lumin.PostProcessor;
using UnityEditor.Lumin.Packaging;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
	class PackageBuildTask : BasicTask
	{
		/// <summary>
		/// Copied from the context at the start of Execute; GetPackageFilters reads _SDK and
		/// _StagingArea, and GetPlayerBinaryFor reads _PlayerPackage.
		/// </summary>
		private SDK _SDK = null;
		private string _StagingArea = "";
		private string _PlayerPackage = "";

		/// <summary>
		/// Its leading newline is removed with Trim before it heads the warning log entry.
		/// </summary>
		private const string
			kMabuPrologue = "\nMagicLeap's mabu tool reported the following warnings during packaging:";


		public override void Execute(PostProcessorContext ctx)
		{
			_PlayerPackage = ctx.PlayerPackage;
			_SDK = ctx.SDK;
			_StagingArea = ctx.StagingArea;
			
			string mabuOut = ctx.MabuStaging;
			string fqProjectRoot = ctx.FullyQualifiedProjectRoot;
			
			EmitProgressUpdate("Packaging Build", 0.0f);

			// *** Copy player to staging area
			string src = GetPlayerBinaryFor(UserBuildSettings.buildVariation);
			string dest = Utils.PathHelper.Combine(_StagingArea, Path.GetFileName(src));
			// A copy can keep a read-only attribute from its source, so the helper clears it on
			// the copy so that the staged file can be overwritten or deleted later.
			CopyAndMakeWritable(src, dest);

			// In this branch no package, manifest or mabu run is produced, and ctx.CompFile,
			// CompFilePath and PackageFile are not set by this task.
			if (ctx.InstallInBuildsFolder)
			{
				// For "Build and Run" we'll copy data directly to Builds folder.
				CopyDataToBuildsFolder(_StagingArea);
			}
			else
			{
				// Create package components 
				PackageBuilder assets = new PackageBuilder();
				// GetPackageFilters is evaluated lazily during this loop, so a missing c++ runtime
				// throws only after the files of every earlier filter have been added.
				foreach (var path in GetPackageFileList(GetPackageFilters()))
				{
					string name = Path.GetFileName(path);
					EmitProgressUpdate(string.Format("Packaging {0}", name), 0.0f);
					// Files whose extension is in GetBinaryExtensions go under "bin" in the
					// package, which matches the bin/Player.elf binary name in the manifest; all
					// other files get no package directory.
					assets.AddToPackage(path, IsBinaryFile(path) ? "bin" : null);
				}

				// CompFile is the component path without an extension, and UseComponent below
				// refers to it; CompFilePath is the same path with ".comp", where the file list is
				// written.
				ctx.CompFile = Utils.PathHelper.Combine(fqProjectRoot, _StagingArea, "assets");
				ctx.CompFilePath = Utils.PathHelper.Combine(fqProjectRoot, _StagingArea, "assets.comp");
				assets.WriteToFile(ctx.CompFilePath);

				// Create package manifest referencing the components 
				PackageBuilder manifest = new PackageBuilder().UseComponent(ctx.CompFile);
				// Named after the lowercased ctx.PackageName set earlier: for example,
				// "com.foo.app" gives com.foo.app.package under the mabu staging folder.
				ctx.PackageFile = Utils.PathHelper.Combine(fqProjectRoot, mabuOut, ctx.PackageName + ".package");
				// Because addToExisting is true, an existing .package file is kept and gains a
				// USES line only if it has none; see PackageBuilder.WriteToFile.
				manifest.WriteToFile(ctx.PackageFile, true);
				// Copies the project's manifest through a temporary file into the staging area and
				// merges build values into it.
				ManifestBuilder.WriteManifestToFile(ctx, Utils.PathHelper.Combine(fqProjectRoot, _StagingArea, "manifest.xml"));

				// Run Mabu
				var invoke = new Packaging.Mabu.MabuInvocation(this, ctx);
				// The callback ignores its argument and reports a progress value of 0 each time it
				// is called.
				var mabuOutput = invoke.Run((p) => {
					EmitProgressUpdate("Packaging", 0.0f);
				});

				WriteMabuOutput(Utils.PathHelper.Combine(fqProjectRoot, _StagingArea, "mabuoutput.txt"), mabuOutput);
				// Removing the temporary manifest makes the next build copy the project's manifest
				// afresh.
				ManifestBuilder.CleanupTemporaryManifest();
			}
		}
		
		
		void CopyAndMakeWritable(string src, string dest)
		{
			FileUtil.CopyFileOrDirectory(src, dest);
			// For example, a copy with ReadOnly | Archive is left with Archive only, and a copy
			// without ReadOnly is not touched.
			var attributes = File.GetAttributes(dest);
			if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				attributes = attributes & ~FileAttributes.ReadOnly;
				File.SetAttributes(dest, attributes);
			}
		}

		string GetPlayerBinaryFor(LuminBuildVariation variation)
		{
			// The result has the form <player package>/<variation directory>/Player.elf, with the
			// directory name taken from BuildHelper.
			return Utils.PathHelper.Combine(_PlayerPackage, Utils.BuildHelper.GetVariationDirFor(variation), "Player.elf");
		}

		string[] GetBinaryExtensions()
		{
			return new string[]{
				".elf",
				".so",
				".sym",
				".dll"
			};
		}

		/// <summary>
		/// Yields one filter per staged location. Filters with recursive: false look only at
		/// the top level of their directory, so the Data filter picks up loose files but not
		/// Data/Managed or Data/Native, which get their own filters for one named file each.
		/// </summary>
		IEnumerable<PackageFilter> GetPackageFilters()
		{
			yield return new PackageFilter(_StagingArea, "Player.elf", recursive: false); // Player binary
			yield return new PackageFilter(Path.Combine(_StagingArea, "Data"), "*", recursive: false);
			yield return new PackageFilter(Utils.PathHelper.Combine(_StagingArea, "Data", "Managed", "Metadata"), "global-metadata.dat", recursive: false); // il2cpp-generated data
			yield return new PackageFilter(Utils.PathHelper.Combine(_StagingArea, "Data", "Native"), "libil2cpp.so", recursive: false); // il2cpp-generated data
			yield return new PackageFilter(Utils.PathHelper.Combine(_StagingArea, "Data", "Plugins"), "*");
			yield return new PackageFilter(Utils.PathHelper.Combine(_StagingArea, "Data", "Resources"), "*");
			yield return new PackageFilter(Utils.PathHelper.Combine(_StagingArea, "Data", "StreamingAssets"), "*");
			yield return new PackageFilter(Utils.PathHelper.Combine(_StagingArea, "Data", "UnitySubsystems"), "*");
			yield return new PackageFilter(Utils.PathHelper.Combine(_StagingArea, "Icon"), "*", recursive: true); // Icon/Model and Icon/Portal
			// Looks up the shared or static library; a null result throws here during enumeration,
			// not when GetPackageFilters is first called.
			var lib = _SDK.Toolchain.GetPathForLibrary("c++_shared", SDK.BinaryType.SharedLibrary | SDK.BinaryType.StaticLibrary);
			if (lib == null)
				throw new System.Exception("Unable to locate c++ runtime in Lumin SDK!");
			// This filter points into the SDK, outside the staging area, and matches only the
			// library's file name.
			yield return new PackageFilter(System.IO.Path.GetDirectoryName(lib), System.IO.Path.GetFileName(lib), recursive: false);
		}


		bool IsBinaryFile(string path)
		{
			// Lowercasing makes the test case-insensitive: "Lib.SO" counts as binary, while
			// "readme.txt" does not.
			var ext = Path.GetExtension(path).ToLower();
			return System.Array.Exists(GetBinaryExtensions(), s => s == ext);
		}


		public override string Name
		{
			get
			{
				return "Package Build";
			}
		}


		/// <summary>
		/// Deletes &lt;developer folder&gt;/build/Lumin/Media and recreates it empty, then moves
		/// the staged Data folder into it. Afterwards the staging area has no Data folder, and
		/// files from any earlier run are gone.
		/// </summary>
		void CopyDataToBuildsFolder(string stagingArea)
		{
			string developerFolder = Unsupported.GetBaseUnityDeveloperFolder();
			string buildFolderParent = System.IO.Path.Combine(developerFolder, "build");
			string buildFolder = System.IO.Path.Combine(buildFolderParent, "Lumin");
			
			EmitProgressUpdate("Move build assets to Builds folder", 0.0f);

			string mlbuildpath = System.IO.Path.Combine(buildFolder, "Media");
			FileUtil.DeleteFileOrDirectory(mlbuildpath);
			System.IO.Directory.CreateDirectory(mlbuildpath);

			FileUtil.MoveFileOrDirectory(stagingArea + "/Data", mlbuildpath + "/Data");
		}


		IEnumerable<string> GetPackageFileList(IEnumerable<PackageFilter> filters)
		{
			foreach (var filter in filters)
			{
				var rootDI = new DirectoryInfo(filter.Directory);
				// Missing directories are skipped, so an absent folder such as
				// Data/StreamingAssets adds no files and raises no error.
				if (!rootDI.Exists)
				{
					continue;
				}

				foreach (var fi in rootDI.GetFiles(filter.FilePattern, filter.SearchOption))
				{
					// Each full path has the staging-area prefix trimmed by TrimPathPrefix before
					// it is yielded.
					yield return Utils.PathHelper.TrimPathPrefix(fi.FullName, _StagingArea);
				}
			}
		}

		/// <summary>
		/// Every line is trimmed and copied to the file at path. Lines that start with "mabu:
		/// warning:" also have that text removed and are collected: for example, "mabu: warning:
		/// icon missing" becomes " icon missing".
		/// </summary>
		void WriteMabuOutput(string path, string output)
		{
			List<string> warnings = new List<string>();
			using (var fStream = File.Create(path))
			{
				using (var sw = new StreamWriter(fStream))
				{
					var lines = output.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.None);
					foreach(var line in lines)
					{
						var trimmed = line.Trim();
						if (trimmed.StartsWith("mabu: warning:"))
							warnings.Add(trimmed.Replace("mabu: warning:", ""));
						sw.WriteLine(trimmed);
					}
				}
			}

			// Nothing is logged when no warning line was found; otherwise one warning entry lists
			// every collected warning after the prologue and a blank line, each prefixed with "-
			// ".
			if (warnings.Count > 0)
			{
				var builder = new System.Text.StringBuilder();
				builder.AppendLine(kMabuPrologue.Trim());
				builder.AppendLine();
				foreach (var w in warnings)
					builder.AppendLine("- " + w);
				Debug.LogWarning(builder.ToString());
			}
		}
	}
}
