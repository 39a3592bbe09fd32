// The editor's part for the Lumin module: finds the module's platform-support type by reflection,
// creates it, and calls what the editor calls for each job. Run it from a project folder:
//   dotnet run --project ../EditorHost -- <command> [-batchmode]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Unity.BuildSystem.Lumin;
using UnityEditor;
using UnityEditor.Build.Reporting;
using UnityEditor.Lumin;
using UnityEditor.Lumin.Packaging;
using UnityEditor.Modules;
using LuminManifest = UnityEditor.Lumin.Packaging.Manifest;

/// <summary>
/// Runs one editor job per process against the module's extensions. The module is resolved by
/// reflection before any command runs, and each command creates the extensions it needs on demand.
/// </summary>
public static class EditorHost
{
    /// <summary>
    /// Printed when no command is given, when the command is unknown, when build has no output
    /// folder and when a build flag is not recognised.
    /// </summary>
    const string Usage = "usage: EditorHost module | preferences | build-settings | player-settings | plugins | api\n" +
                         "       EditorHost build <output folder> [--run] [--development] [--scripts-only] [--install-in-build-folder] [--profiler]";

    /// <summary>
    /// Exit codes are 2 for no arguments, 1 for any failure and 0 for success. LoadModule runs
    /// outside the try block, so a failure to find or create the module ends the process with an
    /// unhandled exception rather than exit code 1.
    /// </summary>
    public static int Main(string[] args)
    {
        // -batchmode is removed wherever it appears, so it can go before or after the command
        // without being taken as the command or a build flag.
        args = args.Where(a => a != "-batchmode").ToArray();
        if (args.Length == 0) { Console.WriteLine(Usage); return 2; }
        var module = LoadModule();
        try
        {
            // An unmatched command leaves the switch and reaches the Fail(Usage) below.
            switch (args[0])
            {
                case "module": ShowModule(module); return 0;
                case "preferences": ShowPreferences(module.CreatePreferenceWindowExtension()); return 0;
                case "build-settings": ShowBuildSettings(module.CreateBuildWindowExtension()); return 0;
                case "player-settings": ShowPlayerSettings(module.CreateSettingsEditorExtension()); return 0;
                case "plugins": ShowPlugins(module.CreatePluginImporterExtension()); return 0;
                // The first argument after build is the output folder. Everything after it is
                // handed to Build as flags.
                case "build": return args.Length < 2 ? Fail(Usage) : Build(module, args[1], args.Skip(2).ToArray());
                case "api": ShowApi(); return 0;
            }
        }
        catch (Exception e)
        {
            // Only the message is printed, without a stack trace. A script compilation error, for
            // example, surfaces here with its list of diagnostics.
            return Fail(e.Message);
        }
        return Fail(Usage);
    }

    static int Fail(string message)
    {
        Console.WriteLine(message);
        return 1;
    }

    /// <summary>As the editor does: the type in the module's assembly that implements IPlatformSupportModule.</summary>
    public static IPlatformSupportModule LoadModule()
    {
        var assembly = Assembly.Load(new AssemblyName("UnityEditor.Lumin.Extensions"));
        // Single throws if the assembly has no concrete implementing type or has more than one.
        // The interface itself and abstract bases are excluded by the IsAbstract test.
        var type = assembly.GetTypes().Single(t => typeof(IPlatformSupportModule).IsAssignableFrom(t) && !t.IsAbstract);
        // nonPublic: true lets a type whose parameterless constructor is not public still be
        // created.
        return (IPlatformSupportModule)Activator.CreateInstance(type, nonPublic: true);
    }

    static void ShowModule(IPlatformSupportModule module)
    {
        var postprocessor = module.CreateBuildPostprocessor();
        var scripting = module.CreateScriptingImplementations();
        Console.WriteLine($"Target: {module.TargetName} ({module.JamTarget})");
        // The extension is asked for with no build options. Build asks again with the chosen
        // options, so the two results can differ if the module takes the options into account.
        Console.WriteLine($"Output extension: {postprocessor.GetExtension(BuildTarget.Lumin, BuildOptions.None)}");
        Console.WriteLine($"Scripting backends: supported {string.Join(", ", scripting.Supported())}; enabled {string.Join(", ", scripting.Enabled())}");
        Console.WriteLine($"IL2CPP compiler configuration selectable: {scripting.AllowIL2CPPCompilerConfigurationSelection()}");
        Console.WriteLine($"Install in build folder: {postprocessor.SupportsInstallInBuildFolder()}");
        var creators = new Dictionary<string, Func<object>>
        {
            { "Build window", module.CreateBuildWindowExtension },
            { "Player settings", module.CreateSettingsEditorExtension },
            { "Plugin importer", module.CreatePluginImporterExtension },
            { "Preferences", module.CreatePreferenceWindowExtension },
        };
        // Each creator is called twice and the two results are compared by reference. The same
        // object both times means the module hands out one cached extension. As a side effect,
        // this creates the extensions.
        foreach (var creator in creators)
            Console.WriteLine($"{creator.Key} extension: {(ReferenceEquals(creator.Value(), creator.Value()) ? "one instance" : "a new instance each time")}");
    }

    /// <summary>
    /// The preferences are read before they are shown and written back after, so the shown values
    /// are the stored ones and any edit is kept.
    /// </summary>
    static void ShowPreferences(IPreferenceWindowExtension preferences)
    {
        preferences.ReadPreferences();
        if (preferences.HasExternalApplications()) preferences.ShowExternalApplications();
        preferences.WritePreferences();
    }

    static void ShowBuildSettings(IBuildWindowExtension window)
    {
        // The host draws the Development Build checkbox itself, and only when the extension allows
        // it. The toggle writes straight to EditorUserBuildSettings.development.
        if (window.ShouldDrawDevelopmentPlayerCheckbox())
            EditorUserBuildSettings.development = EditorGUILayout.Toggle(new UnityEngine.GUIContent("Development Build"), EditorUserBuildSettings.development);
        window.ShowPlatformBuildOptions();
        window.ShowInternalPlatformBuildOptions();
    }

    static void ShowPlayerSettings(ISettingEditorExtension settings)
    {
        if (settings.HasPublishSection()) settings.PublishSectionGUI();
    }

    static void ShowPlugins(IPluginImporterExtension extension)
    {
        var importers = PluginImporter.GetAllImporters();
        foreach (var importer in importers)
            Console.WriteLine($"{importer.assetPath} -> {extension.CalculateFinalPluginPath("Lumin", importer)}");
        // The target name is passed as the string "Lumin" here and in the loop above, not as a
        // BuildTarget.
        Console.WriteLine(extension.CheckFileCollisions("Lumin") ? "Plug-in collisions found." : "No plug-in collisions.");
        // The inspector receives every importer at once, the same array whose paths were printed
        // above.
        extension.OnPlatformSettingsGUI(new PluginImporterInspector(importers));
    }

    /// <summary>
    /// Flags are ORed into one BuildOptions value. For example, "--run --development" gives
    /// AutoRunPlayer | Development = 4 | 1 = 5. A repeated flag changes nothing. An unknown flag
    /// fails before anything is staged.
    /// </summary>
    static int Build(IPlatformSupportModule module, string outputFolder, string[] flags)
    {
        var options = BuildOptions.None;
        var known = new Dictionary<string, BuildOptions>
        {
            { "--run", BuildOptions.AutoRunPlayer }, { "--development", BuildOptions.Development },
            { "--scripts-only", BuildOptions.BuildScriptsOnly }, { "--install-in-build-folder", BuildOptions.InstallInBuildFolder },
            { "--profiler", BuildOptions.ConnectWithProfiler },
        };
        foreach (var flag in flags)
        {
            if (!known.ContainsKey(flag)) return Fail(Usage);
            options |= known[flag];
        }
        var postprocessor = module.CreateBuildPostprocessor();
        // Installing in the build folder needs both UNITY_DEVELOPER_FOLDER to be set and the
        // post-processor to support it. Otherwise the build stops before staging.
        if (options.HasFlag(BuildOptions.InstallInBuildFolder) && !(Unsupported.IsSourceBuild() && postprocessor.SupportsInstallInBuildFolder()))
            return Fail("Install in build folder needs a source build: set UNITY_DEVELOPER_FOLDER.");

        var args = Stage(options);
        // The file name is the product name, a dot and the post-processor's extension for these
        // options. A product "Demo" with extension "x" gives outputFolder/Demo.x, and an empty
        // extension leaves a trailing dot.
        args.installPath = Path.Combine(outputFolder, PlayerSettings.productName + "." + postprocessor.GetExtension(BuildTarget.Lumin, options));
        postprocessor.PostProcess(args);
        // The path is printed only if a file exists there. Either way the exit code is 0, since
        // failures arrive as exceptions caught in Main.
        Console.WriteLine(File.Exists(args.installPath) ? $"Build succeeded: {args.installPath}" : "Build succeeded.");
        return 0;
    }

    /// <summary>
    /// What the editor hands the post-processor: a staging area holding the compiled scripts and the
    /// engine assembly under Data/Managed, the scenes as Data/level files and TypesInScenes.xml.
    /// </summary>
    static BuildPostProcessArgs Stage(BuildOptions options)
    {
        // All staging paths are relative to the working directory, which is why the host must run
        // from the project folder.
        var stagingArea = "Temp/StagingArea";
        var data = stagingArea + "/Data";
        var managed = data + "/Managed";
        // Wiping the staging area first drops files from an earlier build. File.Copy below does
        // not overwrite, so a leftover Unity.dll or level file would otherwise make it throw.
        FileUtil.DeleteFileOrDirectory(stagingArea);
        Directory.CreateDirectory(managed);

        // CompileScripts also writes a copy to Library/ScriptAssemblies and loads the assembly
        // into this process.
        File.WriteAllBytes(Path.Combine(managed, "Assembly-CSharp.dll"), CompileScripts());
        // The engine assembly is the one that defines BuildPipeline, staged under the name
        // Unity.dll.
        File.Copy(typeof(BuildPipeline).Assembly.Location, Path.Combine(managed, "Unity.dll"));

        // Only the top level of Assets/Scenes is searched. Sorting fixes the level numbering, so
        // A.unity becomes level0 and Main.unity becomes level1. With no folder, no levels are
        // staged.
        var scenes = Directory.Exists("Assets/Scenes") ? Directory.GetFiles("Assets/Scenes", "*.unity").OrderBy(s => s).ToArray() : new string[0];
        for (int i = 0; i < scenes.Length; i++)
            File.Copy(scenes[i], Path.Combine(data, "level" + i));
        // For each scene line, the first run of non-space characters after "m_Script:" is taken as
        // a type name. "m_Script: SampleGame.CameraFeed" yields SampleGame.CameraFeed. Names
        // repeated within or across scenes are kept once.
        var types = scenes.SelectMany(File.ReadAllLines).Select(l => Regex.Match(l, @"m_Script:\s*(\S+)")).Where(m => m.Success).Select(m => m.Groups[1].Value).Distinct();
        // The file is written even with no scenes, as an empty types element.
        new XElement("types", types.Select(t => new XElement("type", new XAttribute("fullname", t)))).Save(Path.Combine(managed, "TypesInScenes.xml"));

        // The class registry and report handed over are new, empty objects.
        return new BuildPostProcessArgs
        {
            target = BuildTarget.Lumin,
            options = options,
            stagingArea = stagingArea,
            stagingAreaData = data,
            stagingAreaDataManaged = managed,
            playerPackage = BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.Lumin, options),
            usedClassRegistry = new RuntimeClassRegistry(),
            report = new BuildReport(),
        };
    }

    /// <summary>
    /// Compiles Assets/Scripts into Library/ScriptAssemblies/Assembly-CSharp.dll and loads it into
    /// the editor's domain, where the module looks for attributed types.
    /// </summary>
    static byte[] CompileScripts()
    {
        // Every .cs file under Assets/Scripts is compiled, subfolders included. With no folder, an
        // empty assembly is still emitted.
        var sources = Directory.Exists("Assets/Scripts") ? Directory.GetFiles("Assets/Scripts", "*.cs", SearchOption.AllDirectories) : new string[0];
        // The references are every assembly trusted by the running host plus the engine assembly.
        // Distinct keeps the engine assembly from being referenced twice if it is already in that
        // list.
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
            .Append(typeof(BuildPipeline).Assembly.Location).Distinct().Select(p => MetadataReference.CreateFromFile(p));
        // Each syntax tree keeps its file path so that diagnostics name the source file.
        var compilation = CSharpCompilation.Create("Assembly-CSharp", sources.Select(s => CSharpSyntaxTree.ParseText(File.ReadAllText(s), path: s)),
            references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        using (var stream = new MemoryStream())
        {
            var result = compilation.Emit(stream);
            // Only errors go into the exception text. Warnings are dropped.
            if (!result.Success)
                throw new Exception("Script compilation failed:\n" + string.Join("\n", result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
            var bytes = stream.ToArray();
            Directory.CreateDirectory("Library/ScriptAssemblies");
            File.WriteAllBytes("Library/ScriptAssemblies/Assembly-CSharp.dll", bytes);
            // The assembly is loaded only if no Assembly-CSharp is already in the domain. In one
            // process the first loaded version stays, even though the file on disk is rewritten.
            if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "Assembly-CSharp"))
                Assembly.Load(bytes);
            return bytes;
        }
    }

    /// <summary>
    /// Prints what the SDK and build configuration report, then writes a sample package component
    /// file and a sample manifest, both built from fixed values.
    /// </summary>
    static void ShowApi()
    {
        var sdk = SDK.Find();
        Console.WriteLine($"SDK: {sdk.Path} (host {sdk.Host}, target {sdk.Target})");
        Console.WriteLine($"mabu: {sdk.Mabu.Path} (packages: {string.Join(", ", sdk.Mabu.PackageExtensions)})");
        Console.WriteLine($"mldb: {sdk.Mldb.Path}");
        Console.WriteLine($"clang++: {sdk.Toolchain.GetClangPath()}");
        Console.WriteLine($"ld: {sdk.Toolchain.GetGCCToolPath("ld")}");
        Console.WriteLine($"c++ runtime: {sdk.Toolchain.GetPathForLibrary("c++_shared")}");
        Console.WriteLine($"Build variation: {UserBuildSettings.buildVariation}, debuggable package: {UserBuildSettings.isPackageDebuggable}, " +
                          $"native debugger: {UserBuildSettings.launchWithDebugger} on port {UserBuildSettings.debugPort}");
        Console.WriteLine($"Managed target: {BuildConfig.ManagedTarget}");
        Console.WriteLine($"Defines: {string.Join(" ", BuildConfig.GetCompilerDefines())}");
        Console.WriteLine($"Include paths: {string.Join(" ", BuildConfig.GetIncludePaths(sdk.Path))}");
        Console.WriteLine($"Compiler flags: {string.Join(" ", BuildConfig.GetSharedCompilerLinkerFlags(sdk.Path).Concat(BuildConfig.GetCompilerFlags(sdk.Path)))}");
        Console.WriteLine($"Linker paths: {string.Join(" ", BuildConfig.GetLinkerPaths(sdk.Path))}");
        Console.WriteLine($"Linker flags: {string.Join(" ", BuildConfig.GetLinkerFlags(sdk.Path))}");
        Console.WriteLine($"Linker flags, unprefixed: {string.Join(" ", BuildConfig.GetLinkerFlags(sdk.Path, false))}");
        Console.WriteLine($"Linker libraries: {string.Join(" ", BuildConfig.GetLinkerLibraries())}; forced: {string.Join(" ", BuildConfig.GetLinkerLibraries(true))}");

        // Relative to the working directory, like the staging area.
        var componentFile = "Temp/api/assets.comp";
        new PackageBuilder().AddToPackage("Data/level0").AddToPackage("Player.elf", "bin").WriteToFile(componentFile);
        Console.WriteLine($"PackageBuilder wrote {componentFile}:\n{File.ReadAllText(componentFile)}");

        // The API level, privilege, version code and version name are fixed sample values. They
        // are not collected from the project's scripts.
        var app = new LuminManifest.Application { VisibleName = PlayerSettings.productName, MinimumPlatformAPILevel = 2 };
        app.Privileges.Add("LowLatencyLightwear");
        app.Components.Add(new LuminManifest.Component
        {
            Name = ".fullscreen", VisibleName = PlayerSettings.productName, BinaryName = "bin/Player.elf",
            Type = LuminManifest.ComponentType.COMPONENT_TYPE_FULLSCREEN, Icon = new LuminManifest.Icon(),
        });
        var manifest = new LuminManifest.Manifest { PackageName = PlayerSettings.applicationIdentifier, VersionCode = 1, VersionName = "1.0", App = app };
        Console.WriteLine(manifest.ToManifestXML());
    }
}
