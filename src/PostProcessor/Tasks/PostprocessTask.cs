/*
 * Defines the individual post-build steps that the runner executes against the shared context.
 * Plugins, built-in resources, streaming assets and icons are copied into the staging area, and
 * IL2CPP generates native code from the staged managed data. The requirements task matches
 * attributed types against the references in the staged assemblies and writes the API level and
 * permissions into the context. The deploy task copies staged output and the finished package to
 * the install location, and the steps report progress through the base class event.
 */
using System;
using System.IO;
using System.Linq;
using UnityEditor.Lumin;
using UnityEditor.Lumin.Utils;
using UnityEngine;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
/// <summary>
/// Copies every plugin marked compatible with any platform or with the build target into one
/// Plugins folder under the staged data.
/// </summary>
internal class BundlePluginsTask : BasicTask
{
    public override string Name
    {
      get
      {
        return "Bundle Plugins";
      }
    }

    public override void Execute( PostProcessorContext ctx )
    {
      var target         = ctx.BuildTarget;

      EmitProgressUpdate( "Copy Native Plugins", 0.0f );

      // Extension plugins are only logged here, not copied.
      var extensionPlugins = PluginImporter.GetExtensionPlugins( target );
      foreach( var ext in extensionPlugins )
      {
        Debug.Log( $"Extension Info: {ext.pluginPath} ({ext.architecture})" );
      }

      var destPlugDir = PathHelper.Combine( ctx.StagingAreaData, "Plugins" );
      Directory.CreateDirectory( destPlugDir );

      var plugImporters = PluginImporter.GetImporters( target );
      foreach( var plugin in plugImporters )
      {
        // Each plugin lands directly under Plugins by file name, so
        // "Assets/Plugins/Lumin/libfoo.so" becomes "<data>/Plugins/libfoo.so" and any subfolder
        // structure is dropped.
        if( plugin.GetCompatibleWithAnyPlatform() ||
            plugin.GetCompatibleWithPlatform( target ) )
          FileUtil.CopyFileOrDirectory( plugin.assetPath,                                        Path.Combine( destPlugDir,
                                        Path.GetFileName( plugin.assetPath ) ) );
      }
    }
}

internal class CopyResourcesTask : BasicTask
{
    public override string Name
    {
      get
      {
        return "Copy Resources";
      }
    }

    public override void Execute( PostProcessorContext ctx )
    {
      EmitProgressUpdate( "Copy built-in resources", 0.0f );

      // The Resources folder is created first so the copy below has a parent directory to write
      // into.
      Directory.CreateDirectory( PathHelper.Combine( ctx.StagingAreaData, "Resources" ) );

      FileUtil.CopyFileOrDirectory(
              PathHelper.Combine( ctx.PlayerPackage,
                                  "Data/Resources/unity default resources" ),
              PathHelper.Combine( ctx.StagingAreaData,
                                  "Resources/unity default resources" ) );
    }
}

/// <summary>
/// Only writes log lines naming the build target; it changes no context state.
/// </summary>
internal class DebugBuildStateTask : BasicTask
{
    public override string Name
    {
      get
      {
        return "DebugBuildState";
      }
    }

    public override void Execute( PostProcessorContext ctx )
    {
      var target = ctx.BuildTarget;

        Debug.Log( "Dumping Build State!" );
      Debug.Log( $"Building {target} for MelreNix" );
    }
}

/// <summary>
/// Sets the platform API level and the manifest permission list by matching attributed types
/// against what the built code actually references.
/// </summary>
internal class ExtractPlatformRequirementsTask : BasicTask
  {
    #region Types

    private struct PlatformReference
    {
      public string Name
      {
        get;
        set;
      }

      public uint Level
      {
        get;
        set;
      }
    }

    private struct PrivilegeReference
    {
      public string Name
      {
        get;
        set;
      }

      public string[] Privileges
      {
        get;
        set;
      }
    }

    #endregion Types

    #region Fields

    /// <summary>
    /// Every build starts with this permission, and discovered privileges are added to a copy of
    /// this array.
    /// </summary>
    public readonly string[] kDefaultPermissions =
    {
        "LowLatencyLightwear",
    };

    private readonly System.Collections.Generic.List< PlatformReference > m_PlatformAttributes = new System.Collections.Generic.List< PlatformReference >();
    private readonly System.Collections.Generic.List< PrivilegeReference > m_PrivilegeAttributes = new System.Collections.Generic.List< PrivilegeReference >();
    /// <summary>
    /// Holds the type references collected from the staged managed assemblies. ShouldIncludeType
    /// and PrivilegesForEngineTypes query it only after Execute has run CollectReferences.
    /// </summary>
    private readonly AssemblyReferenceChecker m_Checker = new AssemblyReferenceChecker();
    /// <summary>
    /// Holds the full type names read from TypesInScenes.xml, which ShouldIncludeType uses for
    /// prefix matching.
    /// </summary>
    private readonly System.Collections.Generic.List< string > m_TypesInScenes = new System.Collections.Generic.List< string >();

    #endregion Fields

    #region Properties

    public override string Name
    {
      get
      {
        return "Updating Lumin Manifest";
      }
    }

    #endregion Properties

    #region Methods

    private static System.Collections.Generic.IEnumerable< Type > GetAllTypes()
    {
      // Scans every assembly loaded in the editor's domain, so attributed types that the build
      // does not use are found too and must be filtered by ShouldIncludeType.
      return System.AppDomain.CurrentDomain.GetAssemblies().SelectMany( a => a.GetTypes() );
    }

    private System.Collections.Generic.IEnumerable< T > GetAllAttributesOfType< T >() where T : Attribute
    {
      return GetAllTypes().SelectMany( t => Attribute.GetCustomAttributes( t ) ).Where( a => a is T ).Select( a => a as T );
    }

    /// <summary>
    /// Yields each type that has at least one attribute of type T, paired with all of them. Types
    /// without one are skipped, so callers never see an empty list.
    /// </summary>
    private System.Collections.Generic.IEnumerable< System.Collections.Generic.KeyValuePair< Type, System.Collections.Generic.List< T > > > GetTypesWithAttributes< T >() where T : Attribute
    {
      foreach( var t in GetAllTypes() )
      {
        var attribs = Attribute.GetCustomAttributes( t ).Select( a => a as T ).Where( a => a != null ).ToList();
        if( attribs.Count > 0 )
          yield return new System.Collections.Generic.KeyValuePair< Type, System.Collections.Generic.List< T > >( t, attribs );
      }
    }

    /// <summary>
    /// A type counts as used if the checked assemblies reference it or any scene type name starts
    /// with it. Because this is a prefix test, "Foo.Bar" also matches a scene entry "Foo.BarExtra".
    /// </summary>
    private bool ShouldIncludeType( string name )
    {
      return m_Checker.HasReferenceToType( name ) ||
             m_TypesInScenes.Any( s => s.StartsWith( name ) );
    }

    /// <summary>
    /// Adds privileges implied by engine APIs rather than by attributes. A reference to Microphone
    /// yields AudioCaptureMic, and a reference to UnityWebRequest yields Internet.
    /// </summary>
    private System.Collections.Generic.IEnumerable< string > PrivilegesForEngineTypes( AssemblyReferenceChecker checker )
    {
      if( checker.HasReferenceToType( "UnityEngine.Microphone" ) ) yield return "AudioCaptureMic";
      if( checker.HasReferenceToType( "UnityEngine.Networking.UnityWebRequest" ) ) yield return "Internet";
    }

    private void DiscoverPlatformMappings()
    {
      foreach( var pair in this.GetTypesWithAttributes< UnityEngine.Lumin.UsesLuminPlatformLevelAttribute >() )
      {
        var typeName = pair.Key.FullName;
        // If a type carries several attributes, only the first one's level is used.
        var requiredLevel = pair.Value.Select( a => a.platformLevel ).First();

        if( ShouldIncludeType( typeName ) )
          m_PlatformAttributes.Add( new PlatformReference()
          {
              Name = typeName,
              Level = requiredLevel
          } );
      }
    }

    private void DiscoverPrivilegeMappings()
    {
      foreach( var pair in this.GetTypesWithAttributes< UnityEngine.Lumin.UsesLuminPrivilegeAttribute >() )
      {
        var typeName = pair.Key.FullName;
        // Every privilege from every attribute on the type is kept in one array.
        var privileges = pair.Value.Select( a => a.privilege ).ToArray();

        if( ShouldIncludeType( typeName ) )
          m_PrivilegeAttributes.Add( new PrivilegeReference()
          {
              Name = typeName,
              Privileges = privileges
          } );
      }
    }

    private System.Collections.Generic.IEnumerable< string > GetTypesInScenes( string path )
    {
      // Loads the whole file. Each <type> element contributes its fullname attribute, which the
      // cast turns into null when the attribute is absent.
      var sceneTypes = System.Xml.Linq.XDocument.Load( path );

      foreach( var type in sceneTypes.Descendants( "type" ) )
      {
        yield return ( string )type.Attribute( "fullname" );
      }
    }

    public override void Execute( PostProcessorContext ctx )
    {
      // References must be collected first, because both discovery steps filter types through
      // m_Checker.
      m_Checker.CollectReferences( ctx.StagingAreaDataManaged, true, 0.0f, true );

      m_TypesInScenes.AddRange( GetTypesInScenes( Path.Combine( ctx.StagingAreaDataManaged, "TypesInScenes.xml" ) ) );

      DiscoverPlatformMappings();
      DiscoverPrivilegeMappings();

      // With no included platform-level types the level falls back to 2. Otherwise the highest
      // required level wins, so levels 3 and 5 give 5.
      if( m_PlatformAttributes.Count < 1 )
      {
        ctx.PlatformAPILevel = 2;
      }
      else
      {
        ctx.PlatformAPILevel = m_PlatformAttributes.Select( a => a.Level ).Max();
      }

      // Cloning gives the context its own array rather than the public field's instance.
      var permissions = kDefaultPermissions.Clone() as string[];
      // The attribute privileges (none when no attributed privilege type was included) and the
      // engine-type privileges are appended, and Distinct drops repeats, so the default plus
      // "Internet" named twice gives two entries.
      permissions = permissions.Concat( m_PrivilegeAttributes.SelectMany( a => a.Privileges ) ).Concat( PrivilegesForEngineTypes( m_Checker ) ).Distinct().ToArray();

      ctx.RequiredPermissions = permissions;
    }

    #endregion Methods
}


/// <summary>
/// Copies staged player files into an optional unpackaged folder and copies the built package to
/// the install package path.
/// </summary>
internal class DeployBuildTask : BasicTask
{
    private struct DeployMapping
    {
      public string Destination
      {
        get;
        private set;
      }

      public string Source
      {
        get;
        private set;
      }

      public bool OverwriteExisting
      {
        get;
        private set;
      }

      public bool ShouldCopy
      {
        get;
        private set;
      }

      public void Clean()
      {
        FileUtil.DeleteFileOrDirectory( Destination );
      }

      /// <summary>
      /// With overwrite set, an existing destination is deleted even when ShouldCopy is false, so a
      /// disabled mapping still removes a stale copy.
      /// </summary>
      public void Copy()
      {
        if( OverwriteExisting && PathHelper.Exists( Destination ) )
        {
          Clean();
        }

        if( ShouldCopy )
        {
          FileUtil.CopyFileOrDirectory( Source, Destination );
        }
      }

      public DeployMapping( string src, string dest,
                                   bool copy       = true,
                                   bool overwrite  = true )
      {
        Destination = dest;
        Source = src;
        OverwriteExisting = overwrite;
        ShouldCopy = copy;
      }
    }

    /// <summary>
    /// Set at the start of Execute; every path property below reads through it, so those properties
    /// are only valid during or after Execute.
    /// </summary>
    private PostProcessorContext _ctx;

    private string _InstallPackageFile
    {
      get
      {
        return PathHelper.ToSystemPath( _ctx.InstallPackageFile );
      }
    }

    private string _InstallPath
    {
      get
      {
        return PathHelper.ToSystemPath( _ctx.InstallPath );
      }
    }

    private string _StagingArea
    {
      get
      {
        return PathHelper.ToSystemPath( _ctx.StagingArea );
      }
    }

    private string _MabuStaging
    {
      get
      {
        return PathHelper.ToSystemPath( _ctx.MabuStaging );
      }
    }

    private string _PackageFilePath
    {
      get
      {
        return _ctx.PackageFile;
      }
    }

    private string _PackageFileName
    {
      get
      {
        return Path.GetFileName( _PackageFilePath );
      }
    }

    /// <summary>
    /// For example, InstallPath "Builds" and package file "out/Game.pkg" give
    /// "Builds/Game_unpackaged".
    /// </summary>
    private string _UnpackagedFolder
    {
      get
      {
        return Path.Combine( _InstallPath, Path.GetFileNameWithoutExtension( _PackageFileName ) + "_unpackaged" );
      }
    }

    public override string Name
    {
      get
      {
        return "Deploy Build";
      }
    }

    public override void Execute( PostProcessorContext ctx )
    {
      _ctx = ctx;

      // With install in builds folder the staged data was moved there and no package was made, so
      // there is nothing to deploy.
      if( ctx.InstallInBuildsFolder )
        return;

      if (!Directory.Exists(_InstallPath))
      {
        Directory.CreateDirectory(_InstallPath);
      }

      // When unpackaged copies are off, the whole unpackaged folder is removed, so no stale player
      // files remain next to the package.
      if (UserBuildSettings.copyUnpackagedPlayer && !Directory.Exists(_UnpackagedFolder))
      {
        Directory.CreateDirectory(_UnpackagedFolder);
      }
      else if (!UserBuildSettings.copyUnpackagedPlayer && Directory.Exists(_UnpackagedFolder))
      {
        FileUtil.DeleteFileOrDirectory(_UnpackagedFolder);
      }

      // FilesToDeploy is lazy, so each mapping's paths are evaluated just before its copy. That
      // includes the package lookup, which can throw.
      foreach( var element in FilesToDeploy() )
        element.Copy();
    }

    private string _InstallPackage
    {
      get
      {
        return _InstallPackageFile;
      }
    }

    private string _StagingPackage
    {
      get
      {
        // For example, package name "com.example.app" is looked up as ".out/com.example.app.<ext>"
        // under the Mabu staging folder, once for each SDK package extension.
        return GetPackageFile( Path.Combine( PathHelper.Combine( _MabuStaging, ".out" ), _ctx.PackageName ) );

      }
    }

    /// <summary>
    /// Tries the extensions in the SDK's order and returns the first candidate that exists. If none
    /// exists, the step fails with an exception.
    /// </summary>
    private string GetPackageFile( string path )
      {
        foreach( var ext in _ctx.SDK.Mabu.PackageExtensions )
        {
          var packagePath = string.Format( "{0}.{1}", path, ext );
          if( PathHelper.Exists( packagePath ) )
            return packagePath;
        }
        throw new System.Exception( string.Format( "Unable to find '{0}' package!", path ) );
      }

    /// <summary>
    /// Every mapping but the last depends on copyUnpackagedPlayer. The last uses the defaults, so
    /// the staged package always replaces the install package file.
    /// </summary>
    private System.Collections.Generic.IEnumerable< DeployMapping > FilesToDeploy()
    {
      // Place player binaries in Launch Directory
      yield return new DeployMapping(
              Path.Combine( _StagingArea, "Player.elf" ),
              Path.Combine( _UnpackagedFolder, "Player.elf" ),
              UserBuildSettings.copyUnpackagedPlayer );

        yield return new DeployMapping(
                PathHelper.Combine( _StagingArea, "Data", "Native", "libil2cpp.so" ),
                Path.Combine( _UnpackagedFolder, "libil2cpp.so" ),
                UserBuildSettings.copyUnpackagedPlayer );

        // Unpackaged data
        yield return new DeployMapping( Path.Combine( _StagingArea, "Data" ),
                                      Path.Combine( _UnpackagedFolder, "Data" ),
                                      UserBuildSettings.copyUnpackagedPlayer );
      // Copying the package file into the unpackaged folder requires both settings to be on.
      yield return new DeployMapping( _PackageFilePath, Path.Combine( _UnpackagedFolder, _PackageFileName ), UserBuildSettings.copyUnpackagedPlayer && UserBuildSettings.copyMabuPackageFile );

      // The shared C++ runtime from the SDK toolchain is placed beside Player.elf in the
      // unpackaged folder.
      string lib = _ctx.SDK.Toolchain.GetPathForLibrary( "c++_shared", SDK.BinaryType.SharedLibrary | SDK.BinaryType.StaticLibrary );
      yield return new DeployMapping( lib, Path.Combine( _UnpackagedFolder, Path.GetFileName( lib ) ), UserBuildSettings.copyUnpackagedPlayer );

      // Package
      yield return new DeployMapping( _StagingPackage,        _InstallPackage );
    }

    private System.Diagnostics.ProcessStartInfo CreateMLDBCommand( params string[] arguments )
    {
      var startInfo = new System.Diagnostics.ProcessStartInfo();
      startInfo.CreateNoWindow = true;
      startInfo.FileName = _ctx.SDK.Mldb.Path;
      startInfo.Arguments = string.Join( " ", arguments.Select( a => string.Format( "\"{0}\"", a ) ).ToArray() );
      return startInfo;
    }
}

/// <summary>
/// Copies the top-level files of the configured icon model and portal folders into Icon/Model and
/// Icon/Portal under the staging area.
/// </summary>
internal class GenerateIconTask : BasicTask
  {
    private string _StagingAreaIconModel;
    private string _StagingAreaIconPortal;
    private string _ModelFolderPath;
    private string _PortalFolderPath;

    /// <summary>
    /// Skips .meta files and creates the destination folder on demand. It never overwrites a file
    /// already staged and only logs it instead.
    /// </summary>
    void CopyFile( string originalPath, string fileName, string stagingArea )
    {
      string extension = Path.GetExtension(originalPath);
      if (extension.Equals(".meta"))
      {
        //Do nothing we don't care about meta
      }
      else
      {
        if (!Directory.Exists(stagingArea))
        {
          Debug.Log("Staging area did not exist creating it!");
          Directory.CreateDirectory(stagingArea);
        }
      
        string tempStagingPath = Path.Combine(stagingArea, fileName);
        if (!File.Exists(tempStagingPath))
        {
          FileUtil.CopyFileOrDirectory( originalPath, tempStagingPath );
        }
        else
        {
          Debug.Log("File already exists" + tempStagingPath);
        }
      }
    }

    public override void Execute( PostProcessorContext ctx )
    {
      _ModelFolderPath = PlayerSettings.Lumin.iconModelFolderPath;
      _PortalFolderPath = PlayerSettings.Lumin.iconPortalFolderPath;

      // Both folder settings must be non-empty; otherwise the task does nothing and no icon
      // folders are created.
      if (!IsSetupComplete())
      {
        return;
      }

      EmitProgressUpdate( "Copying icon resources", 0.0f );

      _StagingAreaIconModel = PathHelper.Combine( PathHelper.ToSystemPath( ctx.StagingArea ), "Icon", "Model" );
      _StagingAreaIconPortal = PathHelper.Combine( PathHelper.ToSystemPath( ctx.StagingArea ), "Icon", "Portal" );

      //Grab the models
      string[] modelFiles = Directory.GetFiles(_ModelFolderPath);
      // GetFiles returns only files directly in the folder, so subfolders of the icon folder are
      // not copied.
      foreach( var model in modelFiles )
      {
        string fileName = Path.GetFileName(model);
        CopyFile( model, fileName, _StagingAreaIconModel );
      }

      //Grab the portals
      string[] portalFiles = Directory.GetFiles(_PortalFolderPath);
      foreach (var portal in portalFiles)
      {
        string fileName = Path.GetFileName(portal);
        CopyFile(portal, fileName, _StagingAreaIconPortal);
      }
    }

    public bool IsSetupComplete()
    {
      return !( string.IsNullOrEmpty( _ModelFolderPath )
        || string.IsNullOrEmpty( _PortalFolderPath ) );
    }

    public override string Name
    {
      get
      {
        return "Copy Icons";
      }
    }
}

internal class IL2CPPCodeGenTask : BasicTask
{
    public override string Name
    {
      get
      {
        return "IL2CPP Code Generation";
      }
    }

    public override void Execute( PostProcessorContext ctx )
    {
      var stagingArea       = ctx.StagingArea;
      var stagingAreaData   = ctx.StagingAreaData;
      var stagingAreaDataManaged = ctx.StagingAreaDataManaged;
      var metadata          = PathHelper.Combine( stagingAreaDataManaged, "Metadata" );
      var nativeDir         = PathHelper.Combine( stagingArea, "Native" );
      var resources         = PathHelper.Combine( stagingAreaData, "Resources" );

      EmitProgressUpdate( "Performing IL2CPP Code Generation", 0.0f );

      // The SDK path is exported as MLSDK_UNITY in this process's environment before code
      // generation runs.
      System.Environment.SetEnvironmentVariable("MLSDK_UNITY", ctx.SDK.Path);

      // The provider gets the player package and its variation subfolder, which the buildVariation
      // setting selects.
      var provider  = new IL2CPP.LuminIl2CppPlatformProvider( ctx.BuildTarget,
                                                              ctx.PlayerPackage, 
                                                              ctx.BuildReport,
                                                              PathHelper.Combine( ctx.PlayerPackage, Utils.BuildHelper.GetVariationDirFor( UserBuildSettings.buildVariation ) ) );
      UnityEditorInternal.IL2CPPUtils.RunIl2Cpp( stagingAreaData, provider, null, ctx.UsedClassRegistry );

      UnityEditorInternal.IL2CPPUtils.CopyEmbeddedResourceFiles( stagingAreaData, resources );

      // Copy Metadata
      FileUtil.CreateOrCleanDirectory( metadata );
      // The Metadata folder under Managed was emptied just before this call, so only freshly
      // copied metadata remains.
      UnityEditorInternal.IL2CPPUtils.CopyMetadataFiles( stagingAreaData, metadata );

      // Copy symmap
      UnityEditorInternal.IL2CPPUtils.CopySymmapFile( nativeDir, stagingAreaDataManaged );
    }
}

/// <summary>
/// Delegates to the editor's standard streaming-assets install, targeting the staged data folder.
/// </summary>
internal class InstallStreamingAssetsTask : BasicTask
{
      public override string Name
      {
        get
        {
          return "Install Streaming Assets";
        }
      }

      public override void Execute( PostProcessorContext ctx )
      {
        PostprocessBuildPlayer.InstallStreamingAssets( ctx.StagingAreaData );
      }
}

}
